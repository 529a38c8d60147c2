using Oblatix.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// Tag source instance as stored. SerializedSettings stays an unparsed string, so how to read
    /// it depends on ServiceProviderId.
    /// </summary>
    public class SourceTagSourceInstanceDocument
    {
        private string serviceProviderId;
        private string name;
        private string[] startingTags;
        private bool isApprovedTagSource;
        private string serializedSettings;
        private int documentId;

        public SourceTagSourceInstanceDocument()
        {
        }

        public SourceTagSourceInstanceDocument(object timelineId, object tagSourceInstanceTypeId, object data)
        {
            TimelineId = timelineId.GetAsInt();
            TagSource = tagSourceInstanceTypeId.ToEnum<TagSourceType>();
            SerializedSettings = data.GetAsString();
        }

        public string ServiceProviderId { get => serviceProviderId; set => serviceProviderId = value; }
        public string Name { get => name; set => name = value; }
        public string[] StartingTags { get => startingTags; set => startingTags = value; }
        public bool IsApprovedTagSource { get => isApprovedTagSource; set => isApprovedTagSource = value; }
        public string SerializedSettings { get => serializedSettings; set => serializedSettings = value; }
        /// <summary>
        /// DocumentId is the stored id of this instance.
        /// </summary>
        public int DocumentId { get => documentId; set => documentId = value; }
        public int TimelineId { get; set; }
        public TagSourceType TagSource { get; set; }
        /// <summary>
        /// The level text kept outside the JSON.
        /// </summary>
        public string Level { get; private set; }

        public void SetLevelString(string level)
        {
            Level = level;
        }
    }
}
