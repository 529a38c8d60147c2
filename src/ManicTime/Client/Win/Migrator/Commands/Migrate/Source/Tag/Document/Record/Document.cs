namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Tag.Document.Record
{
    /// <summary>
    /// A stored document: its metadata and its content.
    /// </summary>
    public class Document
    {
        public Metadata Metadata { get; set; }
        public Content Content { get; set; }
    }

    public class Metadata
    {
        public string ManicTimeVersion { get; set; }
    }

    public class Content
    {
    }
}
