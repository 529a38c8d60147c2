/*
 * Turns the source database's servers into target settings DTOs and chooses a main server.
 * Servers, server documents, timeline shares and timelines are all read first. Each server is then
 * joined to its documents and shared timelines by server id and timeline key, and its new id is
 * recorded in migrationInfo. Returns the main server's source id with the DTOs, or null and an
 * empty array when there are no servers.
 */
using System;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server;

internal static partial class ServerSettingsMigration
{
	public static Tuple<int?, SettingsServerDto[]> MigrateServers(SourceDatabaseReader sourceDb, IMigratorService migratorService, MigrationInfo migrationInfo, CancellationToken cancellationToken)
	{
		var servers = sourceDb.GetServers(cancellationToken).ToArray();
		var allDocuments = sourceDb.GetServerDocuments(cancellationToken).ToArray();
		var allShares = sourceDb.GetTimelineShares(cancellationToken).ToArray();
		var allTimelines = sourceDb.GetTimelines(cancellationToken);

		if (!servers.Any())
			return new Tuple<int?, SettingsServerDto[]>(null, new SettingsServerDto[0]);

		// Prefers a Main-typed server, then the first enabled one, then the first server.
		var main = servers.FirstOrDefault((x => x.ServerType == SourceServerType.Main))
				 ?? servers.FirstOrDefault((x => x.IsEnabled));
		if (main == null)
			main = servers.First();

		// The select is lazy; SourceServerIdToTargetServerIdMap is filled only when ToArray runs on return, and only if no
		// server throws.
		var dtos = servers.Select((server =>
		{
			var docs = allDocuments.Where(x => x.ServerId == server.Id);
			var shares = allShares.Where(x => x.ServerId == server.Id);
			// Single throws when a share's timeline key matches no timeline or several.
			var timelines = shares.Select(x => allTimelines.Single((y => y.Key == x.TimelineKey))).ToArray();

			var dto = ToTargetDto(server, docs.FirstOrDefault(), timelines, (server == main), migratorService);
			migrationInfo.SourceServerIdToTargetServerIdMap[server.Id] = dto.Id;
			return dto;
		}));

		return new Tuple<int?, SettingsServerDto[]>(main.Id, dtos.ToArray());
	}
}
