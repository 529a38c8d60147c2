/*
 * Runs as a startup service. StartAsync reads the creation directory from a fresh settings
 * snapshot, runs the embedded Schema.sql script on a new SQLite connection at the chosen path,
 * moves the file when needed and returns Continue; StopAsync does nothing.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Mono.Data.Sqlite;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage.Sqlite;

namespace Shared.Storage.DatabaseInitialization
{
    /// <summary>
    /// Creates the target database with the tables of Schema.sql. With a directory in
    /// "DatabaseInitializationDatabaseCreationDirectory" the file is created there and then moved to
    /// the target path; when it is empty, the file is created in place.
    /// </summary>
    public class DatabaseInitializationService : IStartupService
    {
        private readonly SqliteDatabaseInfo info;
        private readonly GlobalAppSettings appSettings;

        public DatabaseInitializationService(SqliteDatabaseInfo info, GlobalAppSettings appSettings)
        {
            this.info = info;
            this.appSettings = appSettings;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var directory = appSettings.CreateSnapshot().Settings["DatabaseInitializationDatabaseCreationDirectory"] as string;
            // For example, directory "/tmp" and info.Path "/data/a.db" give "/tmp/a.db"; a missing
            // or empty directory gives "/data/a.db".
            var path = string.IsNullOrEmpty(directory) ? info.Path : Path.Combine(directory, Path.GetFileName(info.Path));
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            // The connection keeps the options of info's connection string, but DataSource is
            // replaced by the chosen path.
            using (var connection = new SqliteConnection(new SqliteConnectionStringBuilder(info.ConnectionString) { DataSource = path }.ConnectionString))
            using (var schema = new StreamReader(typeof(DatabaseInitializationService).Assembly.GetManifestResourceStream("Schema.sql")))
            {
                connection.Open();
                connection.Execute(schema.ReadToEnd());
            }

            // File.Move fails when a file already exists at info.Path.
            if (path != info.Path)
            {
                // The move does not create the target folder, so it is created first.
                Directory.CreateDirectory(Path.GetDirectoryName(info.Path));
                File.Move(path, info.Path);
            }

            return Task.FromResult(StartupServiceStartResult.Continue);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(0);
        }
    }
}
