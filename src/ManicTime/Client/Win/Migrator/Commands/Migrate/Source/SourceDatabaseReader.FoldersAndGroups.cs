/*
 * Reads folder and group rows from a SQL Server Compact database for migration. Each reader is an
 * iterator that opens a logging scope and a connection through OpenConnection, builds a SELECT
 * with an IN list, and yields one record per row, mapping columns by position. Nothing runs until
 * the caller enumerates. The connection and scope stay open until enumeration ends or the
 * enumerator is disposed. Cancellation is checked before connecting and again for each row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Oblatix.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Yields folders whose Name matches any entry in folderNames; for example, names A and B'x
        /// give WHERE Name IN ('A', 'B''x').
        /// </summary>
        private IEnumerable<SourceFolder> GetSourceFoldersImpl(CancellationToken cancellationToken, string[] folderNames)
        {
            using var logger = OperationScope.Begin("ENUMERATING SQL CE 4.0 DATABASE", null);

            cancellationToken.ThrowIfCancellationRequested();
            using var conn = OpenConnection(cancellationToken);
            var selectQuery = "SELECT Id, Name, ParentId, FullPath FROM [Folder] WHERE Name IN (" +
                              string.Join(", ", folderNames.Select(NormalizeKey)) + ")";
            // Rows are streamed one at a time through the enumerator, and the using disposes it
            // even when the caller stops early.
            using var rows = conn.ExecuteQuery(selectQuery).GetEnumerator();
            while (rows.MoveNext())
            {
                var r = rows.Current;
                cancellationToken.ThrowIfCancellationRequested();
                // The indexes follow the SELECT column order, so a change to the query's column
                // list must be matched here.
                var folder = new SourceFolder(
                    id: r[0].ToUInt32(),
                    name: r[1].ToStrOrNull(),
                    parentId: r[2].ToUInt32(),
                    fullPath: r[3].ToStrOrNull());

                yield return folder;
            }
        }

        /// <summary>
        /// The ids are joined unquoted because they are integers; for example, {3, 7} gives WHERE
        /// Id IN (3, 7).
        /// </summary>
        private IEnumerable<SourceGroup> GetGroupsByIdsImpl(CancellationToken cancellationToken, int[] ids)
        {
            using var logger = OperationScope.Begin("ENUMERATING SQL CE 4.0 DATABASE", null);

            cancellationToken.ThrowIfCancellationRequested();
            using var conn = OpenConnection(cancellationToken);
            var selectQuery = $"SELECT Id, Name, ParentId, " +
                              $"TotalTimeDuration, TotalIdleTimeDuration, [Type], " +
                              $"Description, Tags, FirstEvent, LastEvent " +
                              $"FROM [Group] WHERE Id IN ({string.Join(", ", ids)})";
            using var rows = conn.ExecuteQuery(selectQuery).GetEnumerator();
            while (rows.MoveNext())
            {
                var r = rows.Current;
                cancellationToken.ThrowIfCancellationRequested();
                // The duration, type, description, tag and event columns use the OrNull
                // conversions, so NULL values become null fields; Id and ParentId are converted
                // without that fallback.
                var @group = new SourceGroup(
                    id: r[0].ToUInt32(),
                    name: r[1].ToStrOrNull(),
                    parentId: r[2].ToUInt32(),
                    totalTime: r[3].ToUInt32OrNull(),
                    totalIdleTime: r[4].ToUInt32OrNull(),
                    type: r[5].ToInt32OrNull(),
                    description: r[6].ToStrOrNull(),
                    tags: r[7].ToStrOrNull(),
                    firstEvent: r[8].ToInt64OrNull(),
                    lastEvent: r[9].ToInt64OrNull());

                yield return @group;
            }
        }

        /// <summary>
        /// Uses the same columns and mapping as GetGroupsByIdsImpl, but matches on FullPath, with
        /// each groupIds entry quoted through NormalizePath.
        /// </summary>
        private IEnumerable<SourceGroup> GetGroupsByKeysImpl(CancellationToken cancelToken, string[] groupIds)
        {
            using var logger = OperationScope.Begin("ENUMERATING SQL CE 4.0 DATABASE", null);

            cancelToken.ThrowIfCancellationRequested();
            using var conn = OpenConnection(cancelToken);
            var selectQuery = $"SELECT Id, Name, ParentId, " +
                              $"TotalTimeDuration, TotalIdleTimeDuration, [Type], " +
                              $"Description, Tags, FirstEvent, LastEvent " +
                              $"FROM [Group] WHERE FullPath IN ({string.Join(", ", groupIds.Select(NormalizePath))})";
            using var rows = conn.ExecuteQuery(selectQuery).GetEnumerator();
            while (rows.MoveNext())
            {
                var r = rows.Current;
                cancelToken.ThrowIfCancellationRequested();
                var @group = new SourceGroup(
                    id: r[0].ToUInt32(),
                    name: r[1].ToStrOrNull(),
                    parentId: r[2].ToUInt32(),
                    totalTime: r[3].ToUInt32OrNull(),
                    totalIdleTime: r[4].ToUInt32OrNull(),
                    type: r[5].ToInt32OrNull(),
                    description: r[6].ToStrOrNull(),
                    tags: r[7].ToStrOrNull(),
                    firstEvent: r[8].ToInt64OrNull(),
                    lastEvent: r[9].ToInt64OrNull());

                yield return @group;
            }
        }

        /// <summary>
        /// The key as a quoted SQL literal for the IN lists above, e.g. O'Hara gives 'O''Hara'.
        /// </summary>
        private static string NormalizeKey(string key)
        {
            return "'" + key.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Paths are quoted the same way as keys, so an apostrophe inside a path is doubled.
        /// </summary>
        private static string NormalizePath(string path)
        {
            return NormalizeKey(path);
        }
    }
}
