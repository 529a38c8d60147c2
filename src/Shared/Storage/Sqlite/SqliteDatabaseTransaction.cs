/*
 * Implements IDatabaseTransaction over one SqliteConnection. The constructor begins the
 * transaction at once. Statements run on its Connection and Transaction, which the document
 * provider and sequence also use. The returned tasks are already completed.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Mono.Data.Sqlite;
using Oblatix.ManicTime.Shared.Helpers;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite
{
    /// <summary>
    /// A transaction on a shared connection; disposing it before Commit rolls it back and leaves
    /// the connection open.
    /// </summary>
    public class SqliteDatabaseTransaction : IDatabaseTransaction
    {
        public SqliteDatabaseTransaction(SqliteConnection connection)
        {
            Connection = connection;
            Transaction = connection.BeginTransaction();
        }

        internal SqliteConnection Connection { get; }

        internal SqliteTransaction Transaction { get; }

        public void Commit()
        {
            Transaction.Commit();
        }

        public void Dispose()
        {
            Transaction.Dispose();
        }

        public Task<int> ExecuteAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            var values = new DynamicParameters();
            // Each parameter is added under its Name, which Dapper binds to @Name in the SQL.
            parameters.Each(x => values.Add(x.Name, x.Value));
            return Task.FromResult(Connection.Execute(sql, values, Transaction));
        }

        public async Task CreateDbRowsAsync(DbTable table, DbRow[] rows, CancellationToken cancellationToken)
        {
            // One statement serves all rows: for columns Id and Content it reads insert into the
            // table (Id, Content) values (@Id, @Content).
            var sql = $"insert into {table.Name} ({string.Join(", ", table.Columns)}) values ({string.Join(", ", table.Columns.Select(x => "@" + x))})";
            // Rows go in one at a time, each value paired with the column at its index.
            foreach (var row in rows)
                await ExecuteAsync(sql, table.Columns.Select((x, i) => DbQueryParameter.Create(x, row.Values[i])).ToArray(), cancellationToken).ConfigureAwait(false);
        }
    }
}
