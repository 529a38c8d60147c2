/*
 * Carries one group read from the source database and turns it into change-log values whose
 * FolderId points at the change already written for its folder. Dapper fills objects through the
 * private constructor and setters; the public constructors set every field directly. WithoutFolder
 * gives a copy whose values carry no folder reference.
 */
using System.Collections.Generic;
using Shared.Storage.Timelines.ChangeLogs;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceGroup
    {
        private int groupId;
        private string displayName;
        private readonly int color;
        private readonly byte[] icon16;
        private readonly byte[] icon32;
        private int? folderId;
        private readonly string textData;
        private string key;
        private readonly bool deleteWhenNotUsed;
        private readonly bool skipColor;
        public int GroupId { get => groupId; }
        public string DisplayName { get => displayName; }
        public int Color { get => color; }
        public byte[] Icon16 { get => icon16; }
        public byte[] Icon32 { get => icon32; }
        public int? FolderId { get => folderId; }
        public string TextData { get => textData; }
        public string Key { get => key; }
        public bool DeleteWhenNotUsed { get => deleteWhenNotUsed; }
        public bool SkipColor { get => skipColor; }
        public int Id { get => groupId; private set => groupId = value; }

        // Columns of the reader's query, which Dapper writes under their own names (FolderId into
        // folderId).
        private string ObjectKey { set => key = value; }
        private string Name { set => displayName = value; }

        private SourceGroup()
        {
        }

        /// <summary>
        /// Color becomes 0 and both icons null; parentId becomes FolderId, description becomes
        /// TextData and tags becomes Key, and both flags are false. A parentId of 0 gives FolderId
        /// 0, not null, so CreateValues then needs an entry for 0.
        /// </summary>
        public SourceGroup(uint id, string name, uint parentId, uint? totalTime, uint? totalIdleTime, int? type,
            string description, string tags, long? firstEvent, long? lastEvent)
            : this((int)id, name, 0, null, null, (int)parentId, description, tags, false, false)
        {
        }

        public SourceGroup(
            int groupId,
            string displayName,
            int color,
            byte[] icon16,
            byte[] icon32,
            int? folderId,
            string textData,
            string key,
            bool deleteWhenNotUsed,
            bool skipColor)
        {
            this.groupId = groupId;
            this.displayName = displayName;
            this.color = color;
            this.icon16 = icon16;
            this.icon32 = icon32;
            this.folderId = folderId;
            this.textData = textData;
            this.key = key;
            this.deleteWhenNotUsed = deleteWhenNotUsed;
            this.skipColor = skipColor;
        }

        public SourceGroup WithoutFolder()
        {
            // A new object with FolderId null and everything else unchanged, sharing the same icon
            // arrays; this object is not altered.
            return new SourceGroup(GroupId, DisplayName, Color, Icon16, Icon32, null, TextData, Key, DeleteWhenNotUsed, SkipColor);
        }

        /// <summary>
        /// The group's values in the timeline's change log; FolderId is the change id of its
        /// folder, which must be written first.
        /// </summary>
        public EntityValues CreateValues(Dictionary<int, int> folderChangeIds)
        {
            var values = new EntityValues { { "Key", Key }, { "Name", DisplayName }, { "Color", Color } };
            // Without a folder the entry is left out; with one, FolderId 7 and a map holding 7 to
            // 42 write 42, and a key missing from the map throws KeyNotFoundException.
            if (FolderId.HasValue)
                values["FolderId"] = folderChangeIds[FolderId.Value];
            return values;
        }
    }
}
