/*
 * Holds one row of per-group statistics: the statistic it belongs to, its group or folder, the
 * timeline and group names, and the span of its events.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbGroupStatisticsGroup
    {
        private int groupStatisticsGroupId;
        private int groupStatisticsId;
        private int? groupId;
        private int? folderId;
        private string timelineName;
        private string groupName;
        private System.DateTime earliestEventStart;
        private System.DateTime latestEventEnd;

        public int GroupStatisticsGroupId { get => groupStatisticsGroupId; set => groupStatisticsGroupId = value; }
        public int GroupStatisticsId { get => groupStatisticsId; set => groupStatisticsId = value; }
        /// <summary>
        /// Both are nullable, so a row may name a group, a folder, or neither.
        /// </summary>
        public int? GroupId { get => groupId; set => groupId = value; }
        public int? FolderId { get => folderId; set => folderId = value; }
        public string TimelineName { get => timelineName; set => timelineName = value; }
        public string GroupName { get => groupName; set => groupName = value; }
        /// <summary>
        /// Unset dates stay at DateTime.MinValue.
        /// </summary>
        public System.DateTime EarliestEventStart { get => earliestEventStart; set => earliestEventStart = value; }
        public System.DateTime LatestEventEnd { get => latestEventEnd; set => latestEventEnd = value; }
    }
}
