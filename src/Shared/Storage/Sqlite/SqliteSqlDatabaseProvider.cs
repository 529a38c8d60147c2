using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mono.Data.Sqlite;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Databases.Sql.Timelines;

namespace Shared.Storage.Sqlite
{
    /// <summary>
    /// The SQLite databases of the run. Each database file gets one connection, opened on first
    /// use and shared: its transactions and every write made without one go through it, so two
    /// connections never wait on each other's locks. A write without a transaction made while a
    /// transaction is open becomes part of that transaction.
    /// </summary>
    public class SqliteSqlDatabaseProvider : ISqlTimelineDatabaseProvider
    {
        private readonly Dictionary<string, SqliteConnection> connections = new Dictionary<string, SqliteConnection>();

        /// <summary>
        /// A relative data source is taken from the directory given.
        /// </summary>
        public static SqliteDatabaseInfo ParseInfo(string connectionString, string directory)
        {
            var builder = new SqliteConnectionStringBuilder(connectionString);
            builder.DataSource = Path.Combine(directory ?? "", builder.DataSource);
            return new SqliteDatabaseInfo(builder.DataSource, builder.ConnectionString);
        }

        /// <summary>
        /// The context argument is not used: the info is all a database needs.
        /// </summary>
        public ISqlDatabase CreateContextDatabase(SqliteDatabaseInfo info, object context)
        {
            return new SqliteSqlDatabase(GetConnection(info));
        }

        public SqliteConnection GetConnection(SqliteDatabaseInfo info)
        {
            if (!connections.TryGetValue(info.Path, out var connection))
            {
                connection = new SqliteConnection(info.ConnectionString);
                connection.Open();
                connections.Add(info.Path, connection);
            }

            return connection;
        }

        public async Task CreateTimelineTablesAsync(IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken)
        {
            await transaction.ExecuteAsync($"create table {EntityNameHelper.GetChangeTableName(changeLogKey)} (Sequence INTEGER NOT NULL PRIMARY KEY, ContentId INTEGER NOT NULL)",
                new DbQueryParameter[0], cancellationToken).ConfigureAwait(false);
            await transaction.ExecuteAsync($"create table {EntityNameHelper.GetContentTableName(changeLogKey)} (Id INTEGER NOT NULL PRIMARY KEY, Content BLOB NOT NULL)",
                new DbQueryParameter[0], cancellationToken).ConfigureAwait(false);
        }

        public DbTable CreateTimelineContentTable(string changeLogKey)
        {
            return new DbTable(EntityNameHelper.GetContentTableName(changeLogKey), "Id", "Content");
        }
    }

    /// <summary>
    /// The file of a database and the connection string that opens it.
    /// </summary>
    public class SqliteDatabaseInfo
    {
        public SqliteDatabaseInfo(string path, string connectionString)
        {
            Path = path;
            ConnectionString = connectionString;
        }

        public string Path { get; }

        public string ConnectionString { get; }
    }

    public class SqliteSqlDatabase : ISqlDatabase
    {
        private readonly SqliteConnection connection;

        public SqliteSqlDatabase(SqliteConnection connection)
        {
            this.connection = connection;
        }

        public Task<IDatabaseTransaction> BeginTransaction(CancellationToken cancellationToken)
        {
            return Task.FromResult<IDatabaseTransaction>(new SqliteDatabaseTransaction(connection));
        }
    }
}
