/*
 * Holds one tag-source item: the tags it carries and its notes, both null until set.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public class SourceTagSourceItem
    {
        private string[] tags;
        private string notes;

        public string[] Tags { get => tags; set => tags = value; }
        public string Notes { get => notes; set => notes = value; }
    }
}
