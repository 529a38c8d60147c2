/*
 * Deserializes Google calendar text data from JSON and returns the account e-mail as the view
 * timeline key, with the calendar title and the account e-mail as properties.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Infrastructure.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar
{
	public static class GoogleCalendarHelper
	{
		#region Static Functions

		public static bool MigrateTargetValues(string textData, out string viewTimelineKey,
			out Dictionary<string, object> properties)
		{
			var sourceGoogleCalendarTextData = JsonSerializer.Deserialize<GoogleCalendarTextData>(textData);

			// The account e-mail replaces the incoming timeline key, so calendars under one
			// account get the same key; the e-mail is also kept as the AccountEmail property.
			viewTimelineKey = sourceGoogleCalendarTextData.AccountEmail;
			properties = new Dictionary<string, object>();
			properties["CalendarName"] = sourceGoogleCalendarTextData.Title;
			properties["AccountEmail"] = sourceGoogleCalendarTextData.AccountEmail;
			return true;
		}
		#endregion //Static Functions
	}
}
