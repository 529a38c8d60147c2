/*
 * Deserializes Exchange calendar text data from JSON and copies its location, subject and both
 * e-mail addresses into a new property dictionary, returning true whenever no exception is thrown.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar
{
	public static class ExchangeCalendarHelper
	{
		#region Static Functions

		public static bool MigrateTargetValues(string textData,
			out Dictionary<string, object> properties)
		{
			var sourceExchangeCalendarTextData = JsonSerializer.Deserialize<ExchangeCalendarTextData>(textData);

			// All four keys are set even when their values are null.
			properties = new Dictionary<string, object>();
			properties["Location"] = sourceExchangeCalendarTextData.Location;
			properties["CalendarSubject"] = sourceExchangeCalendarTextData.CalendarSubject;
			properties["OriginalEmailAddress"] = sourceExchangeCalendarTextData.OriginalEmailAddress;
			properties["OwnerEmailAddress"] = sourceExchangeCalendarTextData.OwnerEmailAddress;

			return true;
		}
		#endregion //Static Functions
	}
}
