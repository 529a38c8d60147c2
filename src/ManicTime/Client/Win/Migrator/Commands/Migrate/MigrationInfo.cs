using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// Collects source-to-target mappings during migration. Both maps are created empty here and
    /// handed out by reference for callers to fill.
    /// </summary>
    public class MigrationInfo
    {
        private readonly Dictionary<int, string> _sourceServerIdToTargetServerIdMap;
        public Dictionary<int, string> SourceServerIdToTargetServerIdMap => _sourceServerIdToTargetServerIdMap;

        private int? _primarySourceServerId;
        public int? PrimarySourceServerId
        {
            get => _primarySourceServerId;
            private set => _primarySourceServerId = value;
        }

        private readonly Dictionary<int, ViewTimeline> _sourceTimelineIdToTargetTimelineMap;
        public Dictionary<int, ViewTimeline> SourceTimelineIdToTargetTimelineMap => _sourceTimelineIdToTargetTimelineMap;

        /// <summary>
        /// Source timeline id → id of the timeline's change log, for the timelines whose change log
        /// was written.
        /// </summary>
        public Dictionary<int, string> TimelineIdMap { get; } = new Dictionary<int, string>();

        /// <summary>
        /// Source timeline id → the migrated timeline, for the same timelines as TimelineIdMap.
        /// </summary>
        public Dictionary<int, MigratedTimeline> Timelines { get; } = new Dictionary<int, MigratedTimeline>();

        public MigrationInfo()
        {
            _sourceTimelineIdToTargetTimelineMap = new Dictionary<int, ViewTimeline>();
            _sourceServerIdToTargetServerIdMap = new Dictionary<int, string>();
        }

        /// <summary>
        /// Null is accepted.
        /// </summary>
        public void SetPrimaryServer(int? primarySourceServerId)
        {
            PrimarySourceServerId = primarySourceServerId;
        }
    }
}
