using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.QuickBooksSettings;

internal class QuickBooksSettingsMigrator
{
	public static QuickBooksSettings LoadQuickBooksSettings(
		SourceDatabaseReader sourceDb,
		CancellationToken cancellationToken)
	{
		var sourceSettings = sourceDb.GetQuickBooksExportSettings(cancellationToken);
		// Null means the source has no export settings, so nothing is written.
		if (sourceSettings == null)
			return null;

		// The export settings' values are carried over as they are stored.
		return new QuickBooksSettings { Values = sourceSettings.Values };
	}
}
