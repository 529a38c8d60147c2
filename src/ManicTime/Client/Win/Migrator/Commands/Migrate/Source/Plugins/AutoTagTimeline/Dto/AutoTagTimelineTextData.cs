/*
 * Holds an auto tag timeline's settings as read from its JSON text data.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    /// <summary>
    /// The text data of an auto tag timeline.
    /// </summary>
    public class AutoTagTimelineTextData
    {
        public string File { get; set; }
        public string FileName { get; set; }
        public string EditUrl { get; set; }
        /// <summary>
        /// The nullable flags tell an absent value apart from false.
        /// </summary>
        public bool? Active { get; set; }
        public string TaskIncludeMask { get; set; }
        public string TaskIncludeRegex { get; set; }
        public string TaskExcludeRegex { get; set; }
        public bool? AfterLastChange { get; set; }
    }
}
