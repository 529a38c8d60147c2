using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// The migrate command. Before anything is copied, it checks that the source database opens
    /// with the given password.
    /// </summary>
    public class MigrateCommand
    {
        private readonly string sourceDatabasePath;
        private readonly string databasePassword;

        public MigrateCommand(string sourceDatabasePath, string databasePassword)
        {
            this.sourceDatabasePath = sourceDatabasePath;
            this.databasePassword = databasePassword;
        }

        public void Execute(CancellationToken cancellationToken)
        {
            new SourceDatabaseReader(sourceDatabasePath, databasePassword).AssertPassword(cancellationToken);
        }
    }
}
