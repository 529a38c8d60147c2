using Shared.Storage.Ids;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Immutable folder record read from the source database; Key and DisplayName are taken as
    /// stored.
    /// </summary>
    public class SourceFolder
    {
        private readonly int folderId;
        private readonly string displayName;
        private readonly int color;
        private readonly string key;
        public int FolderId { get => folderId; }
        public string DisplayName { get => displayName; }
        public int Color { get => color; }
        public string Key { get => key; }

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
    }
}
