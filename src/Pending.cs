// Placeholders for types that later issues write; each is deleted when its issue lands.
namespace Shared.Storage.Sqlite
{
    public interface ISqliteDatabaseProvider { }
    public class SqliteDatabaseProvider : ISqliteDatabaseProvider { }
}
namespace Shared.Storage.Sqlite.DocumentDb { public class SqliteDocumentDatabaseProvider { } }
namespace Shared.Storage.Sqlite.Sequences { public class SqliteSequence { } }
namespace Shared.Storage.DocumentDb
{
    public class DocumentDatabase { }
    public class SqlDocumentDatabase : DocumentDatabase { public SqlDocumentDatabase(object provider, object sequence) { } }
}
namespace Shared.Storage
{
    public class StorageConfigurationService : Oblatix.ManicTime.Shared.StartupServices.IStartupService
    {
        public System.Threading.Tasks.Task<Oblatix.ManicTime.Shared.StartupServices.StartupServiceStartResult> StartAsync(System.Threading.CancellationToken c) { throw new System.NotImplementedException(); }
        public System.Threading.Tasks.Task StopAsync(System.Threading.CancellationToken c) => System.Threading.Tasks.Task.FromResult(0);
    }
}
namespace Shared.Storage.DatabaseInitialization
{
    public class DatabaseInitializationService : Shared.Storage.StorageConfigurationService { }
}
namespace Shared.Storage.Timesheets { public class TimesheetDatabase { } }
namespace Shared.Storage.AppSettings { public class SettingsDatabase { } }
namespace Shared.Storage.QuickBooksSettings { public class QuickBooksSettingsDatabase { } }
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core { public class TargetCoreDatabase { } }
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics { public class StatisticsDatabase { } }
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag { public class LastActiveTagDatabase { } }
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch { public class RecentSearchesDatabase { } }
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class TagSourceInstanceDatabase { }
    public class TagCombinationListDatabase { }
}
internal class MigrationStartupService : Shared.Storage.StorageConfigurationService { }
