namespace Shared.Storage.Databases.Sql.Timelines.Dto
{
    /// <summary>
    /// A change log as its document stores it; Id is its partition.
    /// </summary>
    public class ChangeLogDto
    {
        public int Key { get; set; }

        public string Id { get; set; }

        public string ViewTimelineKey { get; set; }

        public string SchemaName { get; set; }

        public long? FirstSequence { get; set; }

        public long? LastSequence { get; set; }

        public long? ArchivedSequence { get; set; }

        public int LastChangeId { get; set; }
    }
}
