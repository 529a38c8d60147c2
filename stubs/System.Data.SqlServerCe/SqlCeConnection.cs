// Stand-in for SQL Server Compact's connection. Its engine is Windows-native and cannot run under
// Mono, so this hands the work on to SQLite through Mono.Data.Sqlite: a source .sdf is here a
// SQLite file. The connection string's Password is read as SQL Server Compact reads it (a doubled
// quote inside a quoted value is one quote) and handed on by itself as the SQLCipher key (see
// Mono.Data.Sqlite.dll.config), so a database made with a password opens only with that password,
// and Open throws the engine's error otherwise. Values come back typed by the declared column type
// (INT int, BIGINT long, SMALLINT short, BIT bool, DATETIME DateTime).
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private readonly SqliteConnection connection;

        public SqlCeConnection(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var password = builder.TryGetValue("Password", out var value) ? (string)value : null;
            builder.Remove("Password");
            connection = new SqliteConnection(builder.ConnectionString);
            if (password != null)
                connection.SetPassword(password);
        }

        public override string ConnectionString
        {
            get => connection.ConnectionString;
            set => connection.ConnectionString = value;
        }

        public override string Database => connection.Database;

        public override string DataSource => connection.DataSource;

        public override string ServerVersion => connection.ServerVersion;

        public override ConnectionState State => connection.State;

        public override void Open() => connection.Open();

        public override void Close() => connection.Close();

        public override void ChangeDatabase(string databaseName) => connection.ChangeDatabase(databaseName);

        public override DataTable GetSchema(string collectionName) => connection.GetSchema(collectionName);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => connection.BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => connection.CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                connection.Dispose();
            base.Dispose(disposing);
        }
    }
}
