/*
 * Registers the migrate command's startup services on the registry, in this order: migration
 * configuration, storage configuration, database initialization, then the migration itself. The
 * registry is returned so further calls can chain.
 */
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage;
using Shared.Storage.DatabaseInitialization;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public static class MigrateCommandStartupServiceRegistryExtensions
    {
        public static IStartupServiceRegistry AddMigrateCommandStartupServices(this IStartupServiceRegistry startupServiceRegistry)
        {
            return startupServiceRegistry
                .Add<MigrateConfigurationStartupService>()
                .Add<StorageConfigurationService>()
                .Add<DatabaseInitializationService>()
                .Add<MigrationStartupService>();
        }
    }
}
