using Autofac;
using Shared.Storage.Sqlite;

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
        }
    }
}
