/*
 * Saves, for one change log, which change wrote each entity and in which revision, as a single
 * document. The constructor registers the index document's configuration with the document
 * database before any save. SaveAsync then passes the caller's transaction through, so the index
 * is written together with that transaction's other writes.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey
{
    /// <summary>
    /// Which change of a change log wrote the entity of this type and key, and in which revision.
    /// </summary>
    public class EntityKeyItem
    {
        public EntityKeyItem(string entityType, string key, int revision, int changeId)
        {
            EntityType = entityType;
            Key = key;
            Revision = revision;
            ChangeId = changeId;
        }

        public string EntityType { get; }

        public string Key { get; }

        public int Revision { get; }

        public int ChangeId { get; }
    }

    public interface IChangeLogEntityKeyIndexDatabase
    {
        Task SaveAsync(IDatabaseTransaction transaction, string changeLogKey, EntityKeyItem[] items, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Keeps each change log's entity keys as one document in the change log's partition.
    /// </summary>
    public class ChangeLogEntityKeyIndexDatabase : IChangeLogEntityKeyIndexDatabase
    {
        private readonly SqlDocumentDatabase documentDatabase;

        public ChangeLogEntityKeyIndexDatabase(SqlDocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            // The identity function keeps the partition exactly as the given change log key, so a
            // ForPartitions query with that key finds the document. No key property is configured,
            // so the document's own key reads as 0.
            documentDatabase.Configure(DocumentConfiguration.Create<ChangeLogEntityKeyIndex>().UsesGroupKey(x => x.ChangeLogKey, x => x));
        }

        public Task SaveAsync(IDatabaseTransaction transaction, string changeLogKey, EntityKeyItem[] items, CancellationToken cancellationToken)
        {
            // Each call wraps the items in a new index document. The array is stored by reference
            // and not checked, so a null or empty array is saved as it is.
            return documentDatabase.CreateAsync(transaction, new ChangeLogEntityKeyIndex { ChangeLogKey = changeLogKey, Items = items }, cancellationToken);
        }

        public class ChangeLogEntityKeyIndex
        {
            public string ChangeLogKey { get; set; }

            public EntityKeyItem[] Items { get; set; }
        }
    }
}
