/*
 * Prepares and finishes a migration run. StartAsync reads the source database name and password
 * from app settings and derives four paths. It stops early if the source file is missing,
 * registers the configuration in the shared container and runs the migrate command. It then copies
 * the source into a temp area with progress and points the local connection string at a fresh
 * target database. StopAsync, which needs the paths StartAsync stored, copies the temp target to
 * the data directory after a completed migration and may delete the source.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage.Sqlite;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public class MigrateConfigurationStartupService : IStartupService
    {
        /// <summary>
        /// Used when the DatabaseLocation setting is absent.
        /// </summary>
        private const string MigratorSourceDbName = "ManicTime.sdf";
        /// <summary>
        /// Serves as the file name of both the temp target and the final database.
        /// </summary>
        private const string MigratorTargetDbName = "ManicTimeCore.db";

        private readonly GlobalAppSettings _appSettings;
        private readonly ISqliteConnectionStringFactory _sqliteConnectionStringFactory;
        private readonly IContainer _container;
        private readonly ProgressReport _progressReport;
        private readonly TempFileHandler _tempFileHandler;
        /// <summary>
        /// These paths and the password are set in StartAsync and read again in StopAsync.
        /// </summary>
        private string _sourceDbPath;
        private string _sourceCopyPath;
        private string _finalDbPath;
        private string _password;
        private string _targetDbPath;

        public MigrateConfigurationStartupService(GlobalAppSettings appSettings, ISqliteConnectionStringFactory sqliteConnectionStringFactory, IContainer container, ProgressReport progressReport, TempFileHandler tempFileHandler)
        {
            _appSettings = appSettings;
            _container = container;
            _progressReport = progressReport;
            _tempFileHandler = tempFileHandler;
            _sqliteConnectionStringFactory = sqliteConnectionStringFactory;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var settingsSnapshot = _appSettings.CreateSnapshot();
            // Because this name is combined with DataDirectory, a rooted DatabaseLocation replaces
            // that directory entirely.
            var sourceDbName = settingsSnapshot.Settings["DatabaseLocation"]?.ToString() ?? MigratorSourceDbName;

            _sourceDbPath = Path.Combine(settingsSnapshot.DataDirectory, sourceDbName);
            // The source name only selects a temp directory; the file inside is always named
            // MigratorTargetDbName.
            _sourceCopyPath = Path.Combine(settingsSnapshot.DatabaseDirectory, GetTargetDatabaseName(sourceDbName));
            _finalDbPath = Path.Combine(settingsSnapshot.DataDirectory, MigratorTargetDbName);
            _targetDbPath = Path.Combine(settingsSnapshot.DatabaseDirectory, GetTargetDatabaseName(MigratorTargetDbName));

            // Null when no password is stored.
            _password = settingsSnapshot.Settings["DatabasePassword"]?.ToString();

            if (!File.Exists(_sourceDbPath))
            {
                MigratorConsoleWriter.Write(new ConsoleEntry.Error("Source database " + _sourceDbPath + " is missing - nothing to migrate"));
                // Returns Stop before any setting or file is changed.
                return StartupServiceStartResult.Stop;
            }

            var migrateConfiguration = new MigrateConfiguration(_sourceDbPath, _password);

            MigratorConsoleWriter.Write(new ConsoleEntry.Info("Starting migration"));

            var containerBuilder = new ContainerBuilder();
            containerBuilder.RegisterInstance(migrateConfiguration);
            // Update adds the instance to the existing container, so services resolved later can
            // receive MigrateConfiguration.
            containerBuilder.Update(_container);

            // The command runs synchronously on the original source path, before the copy below is
            // made.
            RunCommand(migrateConfiguration, cancellationToken);

            using (OperationScope.Begin("Copying source database", null))
            {
                // Progress is sized by the source file length in bytes; the copy takes the first 5%,
                // the migration the other 95.
                var progress = _progressReport.GetReporter(new FileInfo(_sourceDbPath).Length, 5);

                if (!Directory.Exists(Path.GetDirectoryName(_sourceCopyPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_sourceCopyPath));
                }

                // The true argument lets the copy replace a copy left by an earlier run.
                await Infrastructure.FileHelper.CopyAsync(_sourceDbPath, _sourceCopyPath, true, progress, cancellationToken).ConfigureAwait(false);
            }

            // The copy may have honoured cancellation without throwing, so the token is checked
            // again before the target is touched.
            cancellationToken.ThrowIfCancellationRequested();

            // Removes a stale target so database initialization starts from a new file.
            if (File.Exists(_targetDbPath))
            {
                File.Delete(_targetDbPath);
            }

            var connectionString = _sqliteConnectionStringFactory.Create(_targetDbPath, "", true);

            // The updater is obtained without the token, so a late cancellation cannot block it;
            // only the save can be cancelled.
            using (var settingsUpdater = await _appSettings.CreateUpdaterAsync(CancellationToken.None).ConfigureAwait(false))
            {
                settingsUpdater.Set("DatabaseInitializationDatabaseCreationDirectory", "");
                settingsUpdater.Set(AppSettingKey.LocalDataConnectionString, connectionString);
                await settingsUpdater.SaveAsync(cancellationToken).ConfigureAwait(false);
            }

            return StartupServiceStartResult.Continue;
        }

        private void RunCommand(MigrateConfiguration migrateConfiguration, CancellationToken cancellationToken)
        {
            new MigrateCommand(migrateConfiguration.SourceDatabasePath, migrateConfiguration.DatabasePassword).Execute(cancellationToken);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Without a completed migration, nothing is copied or deleted; only progress is
            // closed.
            if (MigrationResult.Completed)
            {
                var settingsSnapshot = _appSettings.CreateSnapshot();
                MigratorConsoleWriter.Write(new ConsoleEntry.Info("Finalizing migration"));
                // File.Copy is called without overwrite, so an existing final database makes this
                // throw.
                File.Copy(_targetDbPath, _finalDbPath);

                // The source is deleted only when it was the default file; a custom
                // DatabaseLocation is kept.
                if (string.IsNullOrEmpty(settingsSnapshot.Settings["DatabaseLocation"] as string))
                {
                    MigratorConsoleWriter.Write(new ConsoleEntry.Info("Deleting source database"));
                    File.Delete(_sourceDbPath);
                }

                MigratorConsoleWriter.Write(new ConsoleEntry.Info("Migration finished"));
            }

            // Runs whether or not the migration completed.
            _progressReport.ReportCompleted();

            return Task.FromResult(true);
        }

        /// <summary>
        /// The parameter receives a file name, which picks the temp directory.
        /// </summary>
        private string GetTargetDatabaseName(string directory)
        {
            return Path.Combine(_tempFileHandler.GetTempDir(directory), MigratorTargetDbName);
        }
    }
}
