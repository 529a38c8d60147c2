using System;
using System.Threading;
using Newtonsoft.Json;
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

        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }

        /// <summary>
        /// Points the settings of the first version at the new id of their server; an instance
        /// whose server was not migrated is left out (null).
        /// </summary>
        public SourceTagSourceInstanceDocument VirtualUnassignedV1_UpdateSettings(MigrationInfo migrationInfo)
        {
            var settings = JsonConvert.DeserializeObject<SourceServerTagSourceSettings>(SerializedSettings ?? string.Empty, JsonSettingsProvider.GetSettings());
            if (settings == null || !migrationInfo.SourceServerIdToTargetServerIdMap.TryGetValue(settings.ServerId, out var serverId))
                return null;

            SerializedSettings = JsonConvert.SerializeObject(new { ServerId = serverId });
            return this;
        }

        /// <summary>
        /// Nothing read from the source tells what the settings of the second version would take
        /// from it, so the instance is kept as it is.
        /// </summary>
        public SourceTagSourceInstanceDocument VirtualUnassignedV2_UpdateSettings(SourceDatabaseReader sourceDatabaseReader, CancellationToken cancellationToken)
        {
            return this;
        }
    }
}
