/*
 * Carries pinned tags for migration. The array reference is set once in the constructor and is
 * exposed as is.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags
{
    public class SourcePinnedTagsDocument
    {
        private readonly SourcePinnedTag[] pinnedTags;
        public SourcePinnedTag[] PinnedTags { get { return pinnedTags; } }
        public SourcePinnedTagsDocument(SourcePinnedTag[] pinnedTags)
        {
            this.pinnedTags = pinnedTags;
        }
    }
}
