using Dapper;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite.Sequences
{
    /// <summary>
    /// Named counters in the MTSequence table. Without a transaction the target database's shared
    /// connection is used.
    /// </summary>
    public class SqliteSequence
    {
        private readonly ISqliteDatabaseProvider databaseProvider;

        public SqliteSequence(ISqliteDatabaseProvider databaseProvider)
        {
            this.databaseProvider = databaseProvider;
        }

        /// <summary>
        /// The counter's next value: 1 for a name not counted yet.
        /// </summary>
        public int Next(IDatabaseTransaction transaction, string name)
        {
            var sqlite = transaction as SqliteDatabaseTransaction;
            return (sqlite?.Connection ?? databaseProvider.GetConnection()).ExecuteScalar<int>(
                "insert or ignore into MTSequence (Name, Value) values (@Name, 0); update MTSequence set Value = Value + 1 where Name = @Name; select Value from MTSequence where Name = @Name;",
                new { Name = name }, sqlite?.Transaction);
        }
    }
}
