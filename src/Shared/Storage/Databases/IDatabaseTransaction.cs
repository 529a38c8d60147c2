using System;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Databases
{
    /// <summary>
    /// A transaction on a database; what is written through it stays only if Commit is called
    /// before Dispose.
    /// </summary>
    public interface IDatabaseTransaction : IDisposable
    {
        void Commit();

        /// <summary>
        /// Runs the statement with the parameters bound by name (@Name in the SQL) and gives the
        /// number of rows it changed.
        /// </summary>
        Task<int> ExecuteAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken);

        /// <summary>
        /// Inserts each row into the table, its values in the order of the table's columns.
        /// </summary>
        Task CreateDbRowsAsync(DbTable table, DbRow[] rows, CancellationToken cancellationToken);
    }

    public class DbQueryParameter
    {
        public string Name { get; private set; }

        public object Value { get; private set; }

        public static DbQueryParameter Create(string name, object value)
        {
            return new DbQueryParameter { Name = name, Value = value };
        }
    }

    public class DbRow
    {
        public object[] Values { get; private set; }

        public static DbRow Create(params object[] values)
        {
            return new DbRow { Values = values };
        }
    }

    /// <summary>
    /// A table's name, as it goes into SQL, and the columns that its rows fill.
    /// </summary>
    public class DbTable
    {
        public DbTable(string name, params string[] columns)
        {
            Name = name;
            Columns = columns;
        }

        public string Name { get; }

        public string[] Columns { get; }
    }
}
