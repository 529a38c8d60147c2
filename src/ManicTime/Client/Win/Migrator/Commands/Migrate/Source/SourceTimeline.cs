using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using Shared.Storage.Ids;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Immutable timeline record read from the source database. The type names, source address and
    /// text data are kept as the raw stored strings, and UpdateInterval is taken as stored with no
    /// unit applied or checked here.
    /// </summary>
    public class SourceTimeline
    {
        private readonly int timelineId;
        private readonly string typeName;
        private readonly string displayName;
        private readonly int displayOrder;
        private readonly string genericTypeName;
        private readonly string sourceTypeName;
        private readonly string sourceAddress;
        private readonly int updateInterval;
        private readonly string textData;

        public int TimelineId { get => timelineId; }
        public string TypeName { get => typeName; }
        public string DisplayName { get => displayName; }
        public int DisplayOrder { get => displayOrder; }
        public string GenericTypeName { get => genericTypeName; }
        public string SourceTypeName { get => sourceTypeName; }
        public string SourceAddress { get => sourceAddress; }
        public int UpdateInterval { get => updateInterval; }
        public string TextData { get => textData; }

        public SourceTimeline(
            int timelineId,
            string typeName,
            string displayName,
            int displayOrder,
            string genericTypeName,
            string sourceTypeName,
            string sourceAddress,
            int updateInterval,
            string textData
            )
        {
            this.timelineId = timelineId;
            this.typeName = typeName;
            this.displayName = displayName;
            this.displayOrder = displayOrder;
            this.genericTypeName = genericTypeName;
            this.sourceTypeName = sourceTypeName;
            this.sourceAddress = sourceAddress;
            this.updateInterval = updateInterval;
            this.textData = textData;
        }
    }
}
