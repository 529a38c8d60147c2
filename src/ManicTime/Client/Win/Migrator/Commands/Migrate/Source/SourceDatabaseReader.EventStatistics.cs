/*
 * Reads summary statistics from the source database: event counts per group and timeline,
 * per-timeline date ranges, and the five most frequent timeline and title pairs. Each method is a
 * lazy iterator that opens its own connection inside an operation scope, runs one aggregate query
 * and maps each row into a statistics object. Cancellation is checked once before the query and
 * again before each row is yielded. Every query counts only events whose duration is positive in
 * both the UTC and the local time columns.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Data.SqlServerCe;
    using System.Threading;
    using Oblatix.ManicTime.Shared.Database;
    using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
    using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;

    public partial class SourceDatabaseReader 
    {
        /// <summary>
        /// Nothing runs until the caller starts enumerating. The scope and connection stay open
        /// until enumeration finishes or the enumerator is disposed, so callers should enumerate
        /// fully or dispose.
        /// </summary>
        public IEnumerable<SourceDbGroupStatistics> GetGroupStatistics(CancellationToken cancellationToken)
        {
            using (OperationScope.Begin("SourceDatabaseReader.Statistics", null))
            using (SqlCeConnection conn = OpenConnection(cancellationToken))
            {
                // The token is checked here, before the query runs, so a cancellation raised while
                // the connection was opening stops the work before any SQL executes.
                cancellationToken.ThrowIfCancellationRequested();

                // The query groups by both GroupId and timeline name, so one timeline can yield
                // several rows. For example, two groups on the same timeline give two rows, each
                // with its own count.
                var query =
                    @"SELECT
	                    GroupId,
                        TimelineText,
	                    COUNT(1) AS EventsCount,
	                    MIN(StartTime) AS EarliestEvent,
                        MAX(EndTime) AS LatestEvent,
	                    SUM(EndTime - StartTime) AS TotalTime
	                    FROM (
		                    SELECT Event.GroupId, Timeline.Name TimelineText, StartTime, EndTime, Offset FROM Event LEFT JOIN Timeline ON Event.TimelineId = Timeline.TimelineId WHERE (EndTimeUTC - StartTimeUTC) > 0
	                    ) Events
	                    WHERE (EndTime - StartTime) > 0
	                    GROUP BY
		                    GroupId, TimelineText
	                    ORDER BY EventsCount DESC";

                // Rows arrive sorted by descending event count, so the busiest groups come first.
                foreach (object[] row in conn.ExecuteQuery(query))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Only the timeline name and the event count are copied. The count is
                    // converted from the SQL numeric type to an int using the current culture,
                    // because the format provider is null.
                    yield return new SourceDbGroupStatistics
                    {
                        TimelineName = row[1].As<string>(),
                        EventCount = Convert.ToInt32(row[2], null)
                    };
                }
            }
        }

        public IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsSummary(CancellationToken cancellationToken)
        {
            using (OperationScope.Begin("SourceDatabaseReader.GroupStatisticsSummary", null))
            using (SqlCeConnection conn = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Each group is a timeline and is named after it. The key comes from a LEFT JOIN, so
                // events without a matching timeline are grouped under a null name rather than dropped.
                var query =
                    @"SELECT TimelineText, COUNT(1) AS EventsCount,	MIN(StartTime) AS EarliestEvent, MAX(EndTime) AS LatestEvent,
	                SUM(EndTime - StartTime) AS TotalTime
	                FROM (
		                SELECT Timeline.Name TimelineText, StartTime, EndTime, Offset FROM Event LEFT JOIN Timeline ON Event.TimelineId = Timeline.TimelineId WHERE (EndTimeUTC - StartTimeUTC)*60*60*24 > 0
	                ) Events
	                WHERE (EndTime - StartTime) > 0
	                GROUP BY TimelineText
	                ORDER BY EventsCount DESC";

                // Column order is name, count, earliest start, latest end, so indices 2 and 3 are
                // the date range.
                foreach (object[] row in conn.ExecuteQuery(query))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The group name and the timeline name both come from the same column.
                    yield return new SourceDbGroupStatisticsGroup
                    {
                        TimelineName = row[0].As<string>(),
                        GroupName = row[0].As<string>(),
                        EarliestEventStart = row[2].As<DateTime>(),
                        LatestEventEnd = row[3].As<DateTime>()
                    };
                }
            }
        }

        /// <summary>
        /// This shares its operation scope name with GetGroupStatistics.
        /// </summary>
        public IEnumerable<SourceDbTopStatistics> GetTopStatistics(CancellationToken cancellationToken)
        {
            using (OperationScope.Begin("SourceDatabaseReader.Statistics", null))
            using (SqlCeConnection conn = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Events are grouped by each timeline name and title text pair, and LIMIT 5 keeps
                // only the five pairs with the most events.
                var query =
                    @"SELECT
	                    Timeline.Name,
	                    Title.Text as TitleText,
                        COUNT(1) AS EventsCount,
	                    SUM(EndTime - StartTime) AS TotalTime
	                    FROM (
		                    SELECT * FROM Event WHERE (EndTimeUTC - StartTimeUTC) > 0
	                    ) Events
	                    LEFT JOIN Timeline ON Timeline.TimelineId = Events.TimelineId
                        LEFT JOIN Title ON  Title.TitleId= Events.TitleId
	                    WHERE (EndTime - StartTime) > 0
	                    GROUP BY
		                    Timeline.Name, Title.Text
                        ORDER BY EventsCount DESC
                        LIMIT 5";

                foreach (object[] row in conn.ExecuteQuery(query))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The summed duration is read through As<DateTime> rather than as a count.
                    yield return new SourceDbTopStatistics
                    {
                        TimelineName = row[0].As<string>(),
                        TitleText = row[1].As<string>(),
                        EventCount = Convert.ToInt32(row[2], null),
                        DurationTotal = row[3].As<DateTime>()
                    };
                }
            }
        }
    }
}
