namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar
{
    /// <summary>
    /// The text data of a Google calendar timeline.
    /// </summary>
    public class GoogleCalendarTextData
    {
        public string AccountEmail { get; set; }
        public string Title { get; set; }
    }
}
