/*
 * Deserializes Moves text data from JSON, maps its title and account name to snake_case property
 * keys, and always returns true.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.Moves
{
	public static class MovesHelper
	{
		#region Static Functions

		public static bool MigrateTargetValues(string textData,
			out Dictionary<string, object> properties)
		{
			var sourceMovesTextData = JsonSerializer.Deserialize<MovesTextData>(textData);

			properties = new Dictionary<string, object>();
			// The Title field is stored under the app_name key.
			properties["app_name"] = sourceMovesTextData.Title;
			properties["account_name"] = sourceMovesTextData.AccountName;

			return true;
		}
		#endregion //Static Functions
	}
}
