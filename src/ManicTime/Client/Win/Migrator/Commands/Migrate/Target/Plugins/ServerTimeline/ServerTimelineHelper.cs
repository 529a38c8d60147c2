/*
 * Checks a server timeline address of the form serverId:key and rewrites it for the target: it
 * maps the server id and rejects a key that a mapped target timeline already uses. Any failure
 * returns false.
 */
using System.Linq;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Infrastructure.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline
{
	public static class ServerTimelineHelper
	{
		#region Static Functions

		public static bool MigrateTargetValues(SourceTimeline sourceTimeline,
			out string timelineKey, out string sourceAddress, MigrationInfo migrationInfo)
		{
			timelineKey = null;

			sourceAddress = sourceTimeline.GetSourceAddress();

			// For example, address "5:abc" with server 5 mapped to 12, and no target timeline
			// keyed "abc", gives key "abc", address "12:abc" and true. An address with no colon or
			// more than one colon, a non-integer id, or an unmapped id gives false.
			var addressSplit = sourceAddress.Split(':');
			if (addressSplit.Length != 2)
			{
				return false;
			}

			if (int.TryParse(addressSplit[0], out var sourceServerId))
			{
				if (migrationInfo.SourceServerIdToTargetServerIdMap.TryGetValue(sourceServerId, out var targetServerId))
				{
					var targetKey = addressSplit[1];
					timelineKey = targetKey;
					// This is a linear scan over every mapped target timeline, so a key counts as
					// taken if any of them uses it.
					if (!migrationInfo.SourceTimelineIdToTargetTimelineMap.Values.Any(v => v.TimelineKey == targetKey))
					{
						sourceAddress = $"{targetServerId}:{timelineKey}";
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}

			return true;
		}
		#endregion //Static Functions
	}
}
