namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch
{
    public class SourceRecentSearches
    {
        public SourceRecentSearch[] Searches { get; set; }
    }

    /// <summary>
    /// A search text and the id of the view timeline it was made in.
    /// </summary>
    public class SourceRecentSearch
    {
        public int ViewTimelineID { get; set; }
        public string Value { get; set; }
    }
}
