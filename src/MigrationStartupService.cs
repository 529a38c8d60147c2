/*
 * Sets up a migration startup service by storing the injected target databases and services,
 * opening the local data database, and building a reader over the source database named in the run
 * configuration. Both helper methods take tag data from that shared source reader and write it
 * into a settings value the caller passes by reference. Each helper wraps its work in a named
 * operation scope. The constructor must have built the reader before either helper runs.
 */
using System.Linq;
using System.Threading;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DeviceInformation;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage.AppSettings;
using Shared.Storage.Databases.Sql;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timesheets;

internal partial class MigrationStartupService : IStartupService
{
    private readonly TargetCoreDatabase targetCoreDatabase;
    private readonly IDeviceInfoReader deviceInfoReader;
    /// <summary>
    /// Unlike the neighbouring fields, this one is not injected; the constructor creates it.
    /// </summary>
    private readonly ISqlDatabase sqlDatabase;
    private readonly ITimelineService timelineService;
    private readonly IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndex;
    private readonly GlobalAppSettings globalAppSettings;
    private readonly ProgressReport progressReport;
    private readonly StatisticsDatabase statisticsDatabase;
    private readonly TimesheetDatabase timesheetDatabase;
    private readonly LastActiveTagDatabase lastActiveTagDatabase;
    private readonly RecentSearchesDatabase recentSearchesDatabase;
    private readonly QuickBooksSettingsDatabase quickBooksSettingsDatabase;
    private readonly SettingsDatabase settingsDatabase;
    private readonly TagSourceInstanceDatabase tagSourceInstanceDatabase;
    private readonly TagCombinationListDatabase tagCombinationListDatabase;
    private readonly IMigratorService auxiliaryService;
    private readonly SourceDatabaseReader sourceDatabaseReader;
    private const double CompletionPercent = 95;

    /// <summary>
    /// The configuration and database provider are used only inside this constructor and are not
    /// kept as fields. Every other argument is stored unchanged.
    /// </summary>
    public MigrationStartupService(
        MigrateConfiguration configuration,
        SqliteSqlDatabaseProvider databaseProvider,
        TargetCoreDatabase targetCoreDatabase,
        IDeviceInfoReader deviceInfoReader,
        ITimelineService timelineService,
        IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndex,
        GlobalAppSettings globalAppSettings,
        ProgressReport progressReport,
        StatisticsDatabase statisticsDatabase,
        TimesheetDatabase timesheetDatabase,
        LastActiveTagDatabase lastActiveTagDatabase,
        RecentSearchesDatabase recentSearchesDatabase,
        QuickBooksSettingsDatabase quickBooksSettingsDatabase,
        SettingsDatabase settingsDatabase,
        TagSourceInstanceDatabase tagSourceInstanceDatabase,
        TagCombinationListDatabase tagCombinationListDatabase,
        IMigratorService auxiliaryService)
    {
        this.targetCoreDatabase = targetCoreDatabase;
        this.deviceInfoReader = deviceInfoReader;
        // The local data database is opened from the connection string in the current settings
        // snapshot, resolved against the database directory. It is taken once, at construction, so
        // a later change to that setting does not reach this service.
        sqlDatabase = databaseProvider.CreateContextDatabase(SqliteSqlDatabaseProvider.ParseInfo(globalAppSettings.CreateSnapshot().Settings[AppSettingKey.LocalDataConnectionString] as string, globalAppSettings.CreateSnapshot().DatabaseDirectory), null);
        this.timelineService = timelineService;
        this.changeLogEntityKeyIndex = changeLogEntityKeyIndex;
        this.globalAppSettings = globalAppSettings;
        this.progressReport = progressReport;
        this.statisticsDatabase = statisticsDatabase;
        this.timesheetDatabase = timesheetDatabase;
        this.lastActiveTagDatabase = lastActiveTagDatabase;
        this.recentSearchesDatabase = recentSearchesDatabase;
        this.quickBooksSettingsDatabase = quickBooksSettingsDatabase;
        this.settingsDatabase = settingsDatabase;
        this.tagSourceInstanceDatabase = tagSourceInstanceDatabase;
        this.tagCombinationListDatabase = tagCombinationListDatabase;
        this.auxiliaryService = auxiliaryService;
        // The reader is built here rather than injected because it needs the source database's
        // path and password from this run's configuration.
        sourceDatabaseReader = new SourceDatabaseReader(configuration.SourceDatabasePath, configuration.DatabasePassword);
    }

    /// <summary>
    /// Replaces the caller's settings with a copy that carries the converted shortcuts. The value
    /// is passed by ref so that the result of Set is assigned back to the caller's variable.
    /// </summary>
    private void ApplyTagShortcuts(ref DynamicSettings settings, CancellationToken cancellationToken)
    {
        // The using block disposes the scope on every exit path, including the early return when
        // no shortcuts are found.
        using (OperationScope.Begin("MigrateService.MigrateTagShortcuts", null))
        {
            var tagShortcuts = TagShortcutMigrator.ConvertTagShortcuts(sourceDatabaseReader, cancellationToken);
            // If conversion yields an empty sequence, the caller's settings are left as they were.
            // This means an existing shortcut setting is not overwritten with an empty one.
            if (!tagShortcuts.Any()) return;
            settings = settings.Set(AppSettingKey.TagShortcuts, tagShortcuts);
        }
    }

    /// <summary>
    /// Works like ApplyTagShortcuts, but the guard differs. Only a null result is skipped here, so
    /// an empty pinned-tag collection is still written and replaces whatever pinned tags the
    /// settings held.
    /// </summary>
    private void ApplyPinnedTags(ref DynamicSettings settings, CancellationToken cancellationToken)
    {
        using (OperationScope.Begin("MigrateService.MigratePinnedTags", null))
        {
            var pinnedTags = sourceDatabaseReader.GetPinnedTags(cancellationToken);
            // Null from the reader leaves the caller's settings untouched, because the assignment
            // below never runs.
            if (pinnedTags == null) return;
            settings = settings.Set(AppSettingKey.PinnedTags, pinnedTags);
        }
    }
}
