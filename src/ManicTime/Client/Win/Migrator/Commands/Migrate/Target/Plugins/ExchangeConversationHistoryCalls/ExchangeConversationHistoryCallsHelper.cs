/*
 * Deserializes conversation history call text data from JSON and keeps only its calendar subject
 * and original e-mail address as properties, returning true.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls.Dto;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeConversationHistoryCalls
{
	public static class ExchangeConversationHistoryCallsHelper
	{
		#region Static Functions

		public static bool MigrateTargetValues(string textData,
			out Dictionary<string, object> properties)
		{
			var sourceExchangeConversationHistoryCallsTextData = JsonSerializer.Deserialize<ExchangeConversationHistoryCallsTextData>(textData);

			properties = new Dictionary<string, object>();
			// Unlike the Exchange calendar mapping, no owner address or location is copied here;
			// both keys are set even when their values are null.
			properties["CalendarSubject"] = sourceExchangeConversationHistoryCallsTextData.CalendarSubject;
			properties["OriginalEmailAddress"] = sourceExchangeConversationHistoryCallsTextData.OriginalEmailAddress;
			return true;
		}
		#endregion //Static Functions
	}
}
