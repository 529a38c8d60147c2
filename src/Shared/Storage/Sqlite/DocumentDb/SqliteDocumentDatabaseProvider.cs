using System.Collections.Generic;
using System.Linq;
using Dapper;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite.DocumentDb
{
    /// <summary>
    /// Reads and writes the rows of the Document table: Name, Key, GroupKey (the partition),
    /// Timestamp, StorageTimeUtc, QueryValues and Data (the document as JSON). Without a
    /// transaction the target database's shared connection is used.
    /// </summary>
    public class SqliteDocumentDatabaseProvider
    {
        private readonly ISqliteDatabaseProvider databaseProvider;

        public SqliteDocumentDatabaseProvider(ISqliteDatabaseProvider databaseProvider)
        {
            this.databaseProvider = databaseProvider;
        }

        /// <summary>
        /// The row's properties are the table's columns. With replace, a row of the same name and
        /// key is replaced; without it, such a row makes the write fail.
        /// </summary>
        public void Write(IDatabaseTransaction transaction, object row, bool replace)
        {
            var sqlite = transaction as SqliteDatabaseTransaction;
            (sqlite?.Connection ?? databaseProvider.GetConnection()).Execute(
                (replace ? "insert or replace" : "insert") + " into Document (Name, Key, GroupKey, Timestamp, StorageTimeUtc, QueryValues, Data) values (@Name, @Key, @GroupKey, @Timestamp, @StorageTimeUtc, @QueryValues, @Data)",
                row, sqlite?.Transaction);
        }

        /// <summary>
        /// The documents' JSON in key order; with partitions, only the documents in them.
        /// </summary>
        public string[] Read(IDatabaseTransaction transaction, string name, string[] partitions)
        {
            var sqlite = transaction as SqliteDatabaseTransaction;
            return (sqlite?.Connection ?? databaseProvider.GetConnection()).Query<string>(
                "select Data from Document where Name = @Name" + (partitions == null ? "" : " and GroupKey in @Partitions") + " order by Key",
                new { Name = name, Partitions = partitions }, sqlite?.Transaction).ToArray();
        }
    }
}
