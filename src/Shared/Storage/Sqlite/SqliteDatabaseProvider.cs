using Mono.Data.Sqlite;

namespace Shared.Storage.Sqlite
{
    /// <summary>
    /// The target database that StorageConfigurationService points storage at.
    /// </summary>
    public interface ISqliteDatabaseProvider
    {
        /// <summary>
        /// The database's shared open connection.
        /// </summary>
        SqliteConnection GetConnection();
    }

    /// <summary>
    /// Takes the database info that StorageConfigurationService registers, so it can only be built
    /// after that service has started.
    /// </summary>
    public class SqliteDatabaseProvider : ISqliteDatabaseProvider
    {
        private readonly SqliteDatabaseInfo info;
        private readonly SqliteSqlDatabaseProvider databases;

        public SqliteDatabaseProvider(SqliteDatabaseInfo info, SqliteSqlDatabaseProvider databases)
        {
            this.info = info;
            this.databases = databases;
        }

        public SqliteConnection GetConnection()
        {
            return databases.GetConnection(info);
        }
    }
}
