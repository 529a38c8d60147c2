using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace Shared.Storage.Timelines
{
    /// <summary>
    /// A timeline's change log: Id is the change log's key, Schema the schema that its entities
    /// are written and keyed by.
    /// </summary>
    public class Timeline
    {
        public Timeline(string id, ChangeLogSchema schema)
        {
            Id = id;
            Schema = schema;
        }

        public string Id { get; }

        public ChangeLogSchema Schema { get; }
    }

    public interface ITimelineService
    {
        /// <summary>
        /// Creates the change log of the view timeline with the key given, empty, with a new key.
        /// </summary>
        Task<Timeline> CreateTimelineAsync(IDatabaseTransaction transaction, string viewTimelineKey, string schemaName, CancellationToken cancellationToken);
    }
}
