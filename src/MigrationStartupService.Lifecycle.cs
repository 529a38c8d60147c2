/*
 * Runs the migration as one startup step, first copying database settings and then passing one
 * shared MigrationInfo through initialization, timeline reading, change-log migration and
 * statistics migration in that fixed order. Each step is awaited in turn, so a step that throws
 * stops the rest. Stopping does no work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;

internal partial class MigrationStartupService : IStartupService
{
	public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
	{
		var migrationInfo = new MigrationInfo();

		await PrepareDatabasesAsync(cancellationToken).ConfigureAwait(false);
		await InitializeAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
		await ReadTimelinesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
		await MigrateChangeLogsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
		await MigrateStatisticsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);

		// Every step succeeded: MigrateConfigurationStartupService finalizes the run when it stops.
		MigrationResult.Completed = true;

		// This line is reached only if every earlier step returned without throwing.
		Console.CursorVisible = true;

		return StartupServiceStartResult.Continue;
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		return Task.FromResult(true);
	}

	private async Task PrepareDatabasesAsync(CancellationToken cancellationToken)
	{
		using (OperationScope.Begin(StringTable.Get(21495), null))
		{
			var databaseSettings = sourceDatabaseReader.GetDatabaseSettings(cancellationToken);
			// With no settings, only the message is written; the later steps in StartAsync still
			// run.
			if (databaseSettings == null)
			{
				ConsoleLogger.WriteLine(StringTable.Get(21478));
				return;
			}

			// The comparison is case-sensitive, so with UseWindowsUser true, "DOMAIN\a" against a
			// current identity of "DOMAIN\A" is not saved.
			if (!String.IsNullOrEmpty(databaseSettings.UserName)
				&& (databaseSettings.UseWindowsUser == false
					|| databaseSettings.UseWindowsUser == true
					&& String.Equals(databaseSettings.UserName, WindowsIdentity.GetCurrent().Name)))
			{
				using (var settingsUpdater = await globalAppSettings.CreateUpdaterAsync(cancellationToken).ConfigureAwait(false))
				{
					settingsUpdater.Set(StringTable.Get(21389), databaseSettings.UserName);
					await settingsUpdater.SaveAsync(cancellationToken).ConfigureAwait(false);
				}
			}

			using (var tx = await sqlDatabase.BeginTransaction(cancellationToken).ConfigureAwait(false))
			{
				await targetCoreDatabase.SaveDatabaseSettings(tx, databaseSettings.Settings, cancellationToken).ConfigureAwait(false);
				// If saving throws, disposal ends the transaction without this commit.
				tx.Commit();
			}
		}
	}

	private static IEnumerable<SourceTimeline> OrderTimelines(IEnumerable<SourceTimeline> timelines)
	{
		// Id only breaks ties, so TypeOrder 1 with Id 9 still comes before TypeOrder 2 with Id 3.
		return timelines
			.OrderBy(t => t.TypeOrder)
			.ThenBy(t => t.Id);
	}
}
