namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// Statistics header row. The Operator property is backed by the operatorNr field and holds the
    /// string as stored.
    /// </summary>
    public class SourceDbGroupStatistics
    {
        private int groupStatisticsId;
        private string operatorNr;
        private string timelineName;
        private int eventCount;

        public int GroupStatisticsId { get => groupStatisticsId; set => groupStatisticsId = value; }
        public string Operator { get => operatorNr; set => operatorNr = value; }
        public string TimelineName { get => timelineName; set => timelineName = value; }
        public int EventCount { get => eventCount; set => eventCount = value; }
    }
}
