using Autofac;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;

namespace Shared.Storage
{
    /// <summary>
    /// Registers the storage services that the migration writes the new database through.
    /// </summary>
    public class StorageModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SqliteConnectionStringFactory>().As<ISqliteConnectionStringFactory>().SingleInstance();
            // One instance holds the one shared connection of each database file.
            builder.RegisterType<SqliteSqlDatabaseProvider>().AsSelf().As<ISqlTimelineDatabaseProvider>().SingleInstance();
            builder.RegisterType<SqliteDocumentDatabaseProvider>();
            builder.RegisterType<SqliteSequence>();
            builder.RegisterType<ChangeLogEntityKeyIndexDatabase>().As<IChangeLogEntityKeyIndexDatabase>().SingleInstance();
        }
    }
}
