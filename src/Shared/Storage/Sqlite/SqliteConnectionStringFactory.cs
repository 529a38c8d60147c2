/*
 * Builds a Mono.Data.Sqlite connection string from a database path, an optional password and
 * whether a missing file may be created.
 */
namespace Shared.Storage.Sqlite
{
    public interface ISqliteConnectionStringFactory
    {
        string Create(string path, string password, bool createIfMissing);
    }

    /// <summary>
    /// Connection strings for Mono.Data.Sqlite. An empty password leaves the database unencrypted.
    /// </summary>
    public class SqliteConnectionStringFactory : ISqliteConnectionStringFactory
    {
        public string Create(string path, string password, bool createIfMissing)
        {
            // createIfMissing true gives "FailIfMissing=False", so opening the connection creates
            // the file.
            var connectionString = $"Data Source={path};Version=3;FailIfMissing={!createIfMissing};";
            return string.IsNullOrEmpty(password) ? connectionString : connectionString + $"Password={password};";
        }
    }
}
