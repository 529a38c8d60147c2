using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Oblatix.ManicTime.Shared.Helpers;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;

internal class RecentSearchMigrator
{
	public static RecentSearches LoadRecentSearches(
		SourceDatabaseReader sourceDb,
		MigrationInfo migrationInfo,
		CancellationToken cancellationToken)
	{
		var sourceRecentSearches = sourceDb.GetRecentSearches(cancellationToken);
		// Null here means there is nothing to migrate, so the caller gets null rather than an
		// empty list.
		if (sourceRecentSearches == null)
			return null;

		var searches = sourceRecentSearches.Searches.Select((x =>
			{
				// A search whose view timeline has no entry in SourceTimelineIdToTargetTimelineMap is dropped, so the
				// result can be shorter than the source.
				var viewTimeline = migrationInfo.SourceTimelineIdToTargetTimelineMap.GetValueOrDefault(x.ViewTimelineID);
				if (viewTimeline != null)
					return new RecentSearch(x.Value, viewTimeline.TimelineKey);
				return null;
			}))
			.Where((x => x != null))
			.ToArray();

		return new RecentSearches(searches);
	}
}
