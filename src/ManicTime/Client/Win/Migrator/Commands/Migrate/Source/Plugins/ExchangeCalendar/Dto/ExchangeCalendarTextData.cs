namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto
{
    /// <summary>
    /// The text data of an Exchange calendar timeline.
    /// </summary>
    public class ExchangeCalendarTextData
    {
        public string Location { get; set; }
        public string CalendarSubject { get; set; }
        public string OriginalEmailAddress { get; set; }
        public string OwnerEmailAddress { get; set; }
    }
}
