/*
 * Carries one folder read from the source database and turns it into the Key, Name and Color
 * entries of the timeline's change log. Objects come either from Dapper, through the private
 * constructor and setters, or from the public constructors.
 */
using Shared.Storage.Timelines.ChangeLogs;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceFolder
    {
        private int folderId;
        private string displayName;
        private readonly int color;
        private string key;
        public int FolderId { get => folderId; }
        public string DisplayName { get => displayName; }
        public int Color { get => color; }
        public string Key { get => key; }
        /// <summary>
        /// Id and FolderId read the same field; Dapper fills it through Id's private setter.
        /// </summary>
        public int Id { get => folderId; private set => folderId = value; }

        // Columns of the reader's query, which Dapper writes under their own names.
        private string ObjectKey { set => key = value; }
        private string Name { set => displayName = value; }

        /// <summary>
        /// Objects built here keep color 0, since no column sets it.
        /// </summary>
        private SourceFolder()
        {
        }

        /// <summary>
        /// Color becomes 0 and fullPath becomes the folder's Key.
        /// </summary>
        public SourceFolder(uint id, string name, uint parentId, string fullPath)
            : this((int)id, name, 0, fullPath)
        {
        }

        public SourceFolder(
            int folderId,
            string displayName,
            int color,
            string key)
        {
            this.folderId = folderId;
            this.displayName = displayName;
            this.color = color;
            this.key = key;
        }

        /// <summary>
        /// The folder's values in the timeline's change log.
        /// </summary>
        public EntityValues CreateValues(string timelineKey)
        {
            return new EntityValues { { "Key", Key }, { "Name", DisplayName }, { "Color", Color } };
        }
    }
}
