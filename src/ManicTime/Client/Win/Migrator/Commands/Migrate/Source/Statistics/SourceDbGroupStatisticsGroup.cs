namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// Links a statistics entry to either a group or a folder; either id may be null.
    /// </summary>
    public class SourceDbGroupStatisticsGroup
    {
        private int groupStatisticsGroupId;
        private int groupStatisticsId;
        private int? groupId;
        private int? folderId;

        public int GroupStatisticsGroupId { get => groupStatisticsGroupId; set => groupStatisticsGroupId = value; }
        public int GroupStatisticsId { get => groupStatisticsId; set => groupStatisticsId = value; }
        public int? GroupId { get => groupId; set => groupId = value; }
        public int? FolderId { get => folderId; set => folderId = value; }
    }
}
