using System.Collections.Generic;
using System.Linq;
using Shared.Storage.Timelines.ChangeLogs;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Immutable group list record. Color is null when the list has no color of its own.
    /// </summary>
    public class SourceGroupList
    {
        private int groupListId;
        private readonly bool deleteWhenNotUsed;
        private readonly int? color;
        private readonly int[] groupIds;

        public int GroupListId { get => groupListId; }
        public bool DeleteWhenNotUsed { get => deleteWhenNotUsed; }
        public int? Color { get => color; }
        /// <summary>
        /// GroupIds returns the array it was built with, so changes by a caller show up in this
        /// record.
        /// </summary>
        public int[] GroupIds { get => groupIds; }
        public int Id { get => groupListId; private set => groupListId = value; }

        /// <summary>
        /// Used by Dapper. The reader's query gives no group ids, so the list has none.
        /// </summary>
        private SourceGroupList()
        {
            groupIds = new int[0];
        }

        public SourceGroupList(
            int groupListId,
            bool deleteWhenNotUsed,
            int? color,
            int[] groupIds)
        {
            this.groupListId = groupListId;
            this.deleteWhenNotUsed = deleteWhenNotUsed;
            this.color = color;
            this.groupIds = groupIds;
        }

        /// <summary>
        /// The group list's values in the timeline's change log: GroupIds are the change ids of
        /// its groups, which must be written first.
        /// </summary>
        public EntityValues CreateValues(Dictionary<int, int> groupChangeIds)
        {
            return new EntityValues { { "GroupIds", GroupIds.Select(x => groupChangeIds[x]).ToArray() }, { "Color", Color } };
        }
    }
}
