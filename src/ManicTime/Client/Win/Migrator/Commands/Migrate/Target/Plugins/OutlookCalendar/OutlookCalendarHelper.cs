/*
 * Deserializes Outlook calendar text data from JSON and stores its title and account name as
 * properties, returning true.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.OutlookCalendar
{
	public static class OutlookCalendarHelper
	{
		#region Static Functions

		public static bool MigrateTargetValues(string textData,
			out Dictionary<string, object> properties)
		{
			var sourceOutlookCalendarTextData = JsonSerializer.Deserialize<OutlookCalendarTextData>(textData);

			properties = new Dictionary<string, object>();
			// These are the same app_name and account_name keys the Moves mapping uses, so both
			// plugins produce dictionaries of the same shape.
			properties ["app_name"] = sourceOutlookCalendarTextData.Title;
			properties ["account_name"] = sourceOutlookCalendarTextData.AccountName;

			return true;
		}
		#endregion //Static Functions
	}
}
