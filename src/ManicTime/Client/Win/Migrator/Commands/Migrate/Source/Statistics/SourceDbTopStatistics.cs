using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// A title's event count and total duration on one timeline.
    /// </summary>
    public class SourceDbTopStatistics
    {
        public string TimelineName { get; set; }
        public string TitleText { get; set; }
        public int EventCount { get; set; }
        public DateTime DurationTotal { get; set; }
    }
}
