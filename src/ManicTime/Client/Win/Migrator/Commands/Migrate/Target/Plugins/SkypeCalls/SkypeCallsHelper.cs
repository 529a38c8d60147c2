/*
 * Supplies a fixed target schema name for Skype call timelines without reading any source data,
 * always returning true.
 */
using ManicTime.Client.Win.Migrator.Infrastructure.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.SkypeCalls
{
	public static class SkypeCallsHelper
	{
		#region Static Functions

		public static bool MigrateTargetValues(out string schemaName)
		{
			schemaName = "SkypeCallsCorrected";
			return true;
		}
		#endregion //Static Functions
	}
}
