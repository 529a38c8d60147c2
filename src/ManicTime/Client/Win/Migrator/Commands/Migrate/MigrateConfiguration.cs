/*
 * Holds the source database path and its password for the migrate command; the startup service
 * also registers it in the container.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public class MigrateConfiguration
    {
        public MigrateConfiguration(string sourceDatabasePath, string databasePassword)
        {
            SourceDatabasePath = sourceDatabasePath;
            DatabasePassword = databasePassword;
        }

        public string SourceDatabasePath { get; }

        public string DatabasePassword { get; }
    }
}
