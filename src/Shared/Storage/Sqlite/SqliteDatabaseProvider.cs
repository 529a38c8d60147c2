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
        private readonly SqliteSqlDatabaseProvider sqlDatabaseProvider;

        public SqliteDatabaseProvider(SqliteDatabaseInfo info, SqliteSqlDatabaseProvider sqlDatabaseProvider)
        {
            this.info = info;
            this.sqlDatabaseProvider = sqlDatabaseProvider;
        }

        public SqliteConnection GetConnection()
        {
            return sqlDatabaseProvider.GetConnection(info);
        }
    }
}
