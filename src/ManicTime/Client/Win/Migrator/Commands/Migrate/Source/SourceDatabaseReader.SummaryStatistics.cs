/*
 * Reads two kinds of statistics rows from a SQL Server Compact source database and streams them as
 * typed objects. Both methods are iterators, so nothing runs until the caller enumerates. The
 * operation scope and connection stay open until enumeration finishes or the enumerator is
 * disposed. Cancellation is checked before the query and again before each row is yielded.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Oblatix.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Yields every row of GroupStatistics, mapping columns by position, so the table's column
        /// order must match the indexes used below.
        /// </summary>
        public IEnumerable<SourceDbStatisticsGroup> GetGroupStatisticsForAllGroups(CancellationToken cancelToken)
        {
            using (OperationScope.Begin("Reading-group-statistic-groups", null))
            using (SqlCeConnection sqlCeConnection = OpenConnection(cancelToken))
            {
                cancelToken.ThrowIfCancellationRequested();
                string getGroupStatisticsForAllGroups = "SELECT * FROM GroupStatistics";
                // If a column comes back as DBNull, the string fields become empty strings, but
                // Convert.ToInt32 and Convert.ToDateTime throw.
                foreach (object[] row in sqlCeConnection.ExecuteQuery(getGroupStatisticsForAllGroups))
                {
                    // Checked per row so a long read can stop between records; the exception
                    // unwinds both using blocks, closing the connection.
                    cancelToken.ThrowIfCancellationRequested();
                    // With a null format provider, a date stored as a string is parsed using the
                    // current culture.
                    yield return new SourceDbStatisticsGroup
                    {
                        TagsExpression = Convert.ToString(row[0]),
                        Date = Convert.ToDateTime(row[1], null),
                        AppIdAndBaseId = Convert.ToString(row[2]),
                        GroupGuid = Convert.ToString(row[3]),
                        Tags = Convert.ToInt32(row[4]),
                        Color = Convert.ToString(row[5]),
                        Name = Convert.ToString(row[6]),
                        ConsideredStampedForTag = Convert.ToInt32(row[7]),
                    };
                }
            }
        }

        /// <summary>
        /// Yields SummaryDay rows with Scope 0, limited by a date range, tags expression and app
        /// id, again mapped by column position.
        /// </summary>
        public IEnumerable<SourceDbStatistics> GetApplicationStatistics(CancellationToken cancelToken)
        {
            using (OperationScope.Begin("Reading-statistics", null))
            using (SqlCeConnection connection = OpenConnection(cancelToken))
            {
                cancelToken.ThrowIfCancellationRequested();
                string query = $"SELECT * FROM SummaryDay WHERE Scope = 0 AND Date >= $Date0 AND Date <= $Date1 AND TagsExpression = $TagsExpression AND AppId = $AppId";
                foreach (object[] row in connection.ExecuteQuery(query))
                {
                    cancelToken.ThrowIfCancellationRequested();
                    // Time is read as a 64-bit value, while Count uses Int32.
                    yield return new SourceDbStatistics
                    {
                        TagsExpression = Convert.ToString(row[0]),
                        Date = Convert.ToDateTime(row[1], null),
                        Name = Convert.ToString(row[2]),
                        Time = Convert.ToInt64(row[3]),
                        LastTime = Convert.ToDateTime(row[4], null),
                        Description = Convert.ToString(row[5]),
                        Count = Convert.ToInt32(row[6]),
                    };
                }
            }
        }
    }
}
