namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar
{
    /// <summary>
    /// The text data of an Outlook calendar timeline.
    /// </summary>
    public class OutlookCalendarTextData
    {
        public string Title { get; set; }
        public string AccountName { get; set; }
    }
}
