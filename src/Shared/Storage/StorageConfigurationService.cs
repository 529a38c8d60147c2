using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage.Sqlite;

namespace Shared.Storage
{
    /// <summary>
    /// Points storage at the target database: registers the info of the connection string in
    /// "DatabasePath", which MigrateConfigurationStartupService writes when it starts. Everything
    /// that opens the target database is built from that info, so after this service.
    /// </summary>
    public class StorageConfigurationService : IStartupService
    {
        private readonly GlobalAppSettings appSettings;
        private readonly IContainer container;

        public StorageConfigurationService(GlobalAppSettings appSettings, IContainer container)
        {
            this.appSettings = appSettings;
            this.container = container;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var snapshot = appSettings.CreateSnapshot();
            var builder = new ContainerBuilder();
            builder.RegisterInstance(SqliteSqlDatabaseProvider.ParseInfo(snapshot.Settings[AppSettingKey.LocalDataConnectionString] as string, snapshot.DatabaseDirectory));
            builder.Update(container);
            return Task.FromResult(StartupServiceStartResult.Continue);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(0);
        }
    }
}
