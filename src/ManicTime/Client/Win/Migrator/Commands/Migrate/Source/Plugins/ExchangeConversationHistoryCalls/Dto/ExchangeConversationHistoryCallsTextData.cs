namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls.Dto
{
    /// <summary>
    /// The text data of an Exchange conversation history calls timeline.
    /// </summary>
    public class ExchangeConversationHistoryCallsTextData
    {
        public string CalendarSubject { get; set; }
        public string OriginalEmailAddress { get; set; }
    }
}
