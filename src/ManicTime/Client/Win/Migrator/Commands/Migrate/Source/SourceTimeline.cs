using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Immutable timeline record read from the source database. The type names, source address and
    /// text data are kept as the raw stored strings, and UpdateInterval is taken as stored with no
    /// unit applied or checked here.
    /// </summary>
    public class SourceTimeline
    {
        private int timelineId;
        private readonly string typeName;
        private string displayName;
        private int displayOrder;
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
        public int Id { get => timelineId; private set => timelineId = value; }
        public string Key { get; private set; }
        /// <summary>
        /// Application timelines come first: the timelines after them refer to their activities.
        /// </summary>
        public int TypeOrder { get => GetSchemaName() == ChangeLogSchemas.Application.Name ? 0 : 1; }

        // Columns of the reader's query, which Dapper writes under their own names.
        private string ObjectKey { set => Key = value; }
        private string Name { set => displayName = value; }
        private int SortOrder { set => displayOrder = value; }

        private SourceTimeline()
        {
        }

        /// <summary>
        /// The type of the timeline's data. The reader's query gives the type only as the
        /// timeline's ObjectKey, so Key stands in when TypeName is not known.
        /// </summary>
        public string GetSchemaName() => TypeName ?? Key;

        public string GetSourceAddress() => SourceAddress;

        /// <summary>
        /// The source type names the plugin that fills the timeline; null for a plain timeline.
        /// </summary>
        public string GetPluginKey() => SourceTypeName;

        public string GetTextData() => TextData;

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
