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
        public string Key { get; private set; }
        public string StatisticsGroupName { get; private set; }
        public int TimelineId { get; private set; }

        // Columns of GetStatisticsGroupsWithStatistics, which Dapper writes under their own names: of
        // its two Id columns the statistic's comes last and is kept, and Name is the group's.
        private int Id { set => groupStatisticsId = value; }
        private string ObjectKey { set => Key = value; }
        private string Name { set => StatisticsGroupName = value; }
    }
}
