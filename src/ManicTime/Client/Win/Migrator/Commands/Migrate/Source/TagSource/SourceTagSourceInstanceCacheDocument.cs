using Oblatix.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// Cached tags of one tag source instance. Timestamp is kept as a raw string, not parsed to a
    /// date.
    /// </summary>
    public class SourceTagSourceInstanceCacheDocument
    {
        private SourceTagSourceItem[] tags;
        private string timestamp;
        private int tagSourceInstanceId;

        public SourceTagSourceInstanceCacheDocument()
        {
        }

        public SourceTagSourceInstanceCacheDocument(object timelineId, object tagSourceInstanceTypeId, object cachedData)
        {
            TimelineId = timelineId.GetAsInt();
            TagSource = tagSourceInstanceTypeId.ToEnum<TagSourceType>();
            CachedData = cachedData.GetAsString();
        }

        public SourceTagSourceItem[] Tags { get => tags; set => tags = value; }
        public string Timestamp { get => timestamp; set => timestamp = value; }
        public int TagSourceInstanceId { get => tagSourceInstanceId; set => tagSourceInstanceId = value; }
        public long Id { get; set; }
        public int TimelineId { get; set; }
        public TagSourceType TagSource { get; set; }
        public string CachedData { get; set; }
    }
}
