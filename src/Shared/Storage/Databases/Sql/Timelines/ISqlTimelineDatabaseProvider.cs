using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;

namespace Shared.Storage.Databases.Sql.Timelines
{
    /// <summary>
    /// The tables of one change log: its change table (Sequence, ContentId) and its content table
    /// (Id, Content), both named after the change log's key.
    /// </summary>
    public interface ISqlTimelineDatabaseProvider
    {
        /// <summary>
        /// Creates the change log's change and content tables; call it once, when the change log
        /// is created.
        /// </summary>
        Task CreateTimelineTablesAsync(IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken);

        /// <summary>
        /// The content table of the change log, for CreateDbRowsAsync; rows are (Id, Content).
        /// </summary>
        DbTable CreateTimelineContentTable(string changeLogKey);
    }

    public static class EntityNameHelper
    {
        public static string GetChangeTableName(string changeLogKey)
        {
            return Quote("Change_" + changeLogKey);
        }

        public static string GetContentTableName(string changeLogKey)
        {
            return Quote("Content_" + changeLogKey);
        }

        /// <summary>
        /// A quoted SQL name, so a key may hold any character (a GUID's dashes, for example).
        /// </summary>
        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
