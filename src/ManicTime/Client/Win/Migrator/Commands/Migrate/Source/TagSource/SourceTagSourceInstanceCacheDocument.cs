/*
 * Holds one cached tag-source row. The converting constructor passes the raw column values through
 * the shared helpers into TimelineId, TagSource and CachedData, and the JSON in CachedData is
 * parsed into tag combinations on demand. Tags, Timestamp and TagSourceInstanceId are not set by
 * that constructor.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public class SourceTagSourceInstanceCacheDocument
    {
        private SourceTagSourceItem[] tags;
        private string timestamp;
        private int tagSourceInstanceId;

        public SourceTagSourceInstanceCacheDocument()
        {
        }

        /// <summary>
        /// Only these three properties are filled; the rest keep their defaults.
        /// </summary>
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

        /// <summary>
        /// The tag combinations that CachedData holds as JSON; none when it is empty.
        /// </summary>
        public SourceTagCombination[] ParsedData => JsonConvert.DeserializeObject<SourceTagCombination[]>(CachedData ?? "[]", JsonSettingsProvider.GetSettings());

        /// <summary>
        /// Parsed with the invariant culture and RoundtripKind, so a trailing Z gives a Utc value,
        /// an offset gives a Local one, and neither gives Unspecified; a null Timestamp throws.
        /// </summary>
        public DateTime ParsedLastModified => DateTime.Parse(Timestamp, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }

    /// <summary>
    /// One cached tag combination: the tag's id and its value.
    /// </summary>
    public class SourceTagCombination
    {
        public string TagId { get; set; }

        public string TagValue { get; set; }
    }
}
