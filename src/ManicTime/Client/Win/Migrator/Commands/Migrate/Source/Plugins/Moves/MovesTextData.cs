namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves
{
    /// <summary>
    /// The text data of a Moves timeline.
    /// </summary>
    public class MovesTextData
    {
        public string Title { get; set; }
        public string AccountName { get; set; }
    }
}
