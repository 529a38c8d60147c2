/*
 * Reads settings, tag-source data, server records, timeline shares, FreshBooks daily caches and
 * sequence values from a SQL Server Compact source database. Each public method opens its own
 * connection through OpenConnection, which checks for cancellation before connecting. The
 * single-value readers run a scalar query and deserialize a JSON cache with the shared serializer
 * settings, returning null when no row matches. The row readers are lazy iterators that keep their
 * connection and reader open until enumeration ends or the enumerator is disposed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlServerCe;
using System.Threading;
using Oblatix.ManicTime.Shared.Database;
using Dapper;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Tag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// ExecuteScalar takes the first column of the first row, so this returns at most one
        /// cached pomodoro record.
        /// </summary>
        public SourceLastPomodoroTag GetLastPomodoroTag(CancellationToken cancellationToken)
        {
            using var _ = OperationScope.Begin("LoadSourceData", null);

            // The CASE ranks PomodoroLastUsed as 0 and LastPomodoroData as 1, so when both have a
            // non-null cache the PomodoroLastUsed one is returned.
            const string SQL = @"
SELECT
  v.Cache
FROM
  [ClientOptionValue] v
WHERE
  v.Identifier IN ('PomodoroLastUsed', 'LastPomodoroData')
  AND v.Cache is not null
ORDER BY
  case when v.Identifier = 'PomodoroLastUsed' then 0 else 1 end
";

            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            var cache = connection
                .ExecuteScalar<string>(SQL);

            // Null here means neither identifier has a non-null cache, so the caller gets no
            // pomodoro data rather than an error.
            if (cache == null)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SourceLastPomodoroTag>(cache, JsonSettingsProvider.GetSettings());
        }

        /// <summary>
        /// Same scalar-then-deserialize pattern as the pomodoro reader, for the single
        /// RecentSearches option.
        /// </summary>
        public SourceRecentSearches GetRecentSearches(CancellationToken cancellationToken)
        {
            using var _ = OperationScope.Begin("LoadSourceData", null);
            const string SQL = @"
SELECT
  v.Cache
FROM
  [ClientOptionValue] v
WHERE
  v.Identifier = 'RecentSearches'
  AND v.Cache is not null
";

            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            var cache = connection
                .ExecuteScalar<string>(SQL);

            if (cache == null)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SourceRecentSearches>(cache, JsonSettingsProvider.GetSettings());
        }

        /// <summary>
        /// Reads the QuickBooks Online export settings option and deserializes its JSON cache, or
        /// returns null when it is absent.
        /// </summary>
        public SourceQuickBooksExportSettings GetQuickBooksExportSettings(CancellationToken cancellationToken)
        {
            using var _ = OperationScope.Begin("LoadSourceData", null);

            const string SQL = @"
SELECT
  v.Cache
FROM
  [ClientOptionValue] v
WHERE
  v.Identifier = 'PluginQuickbooksOnlineExportSettings'
  AND v.Cache is not null
";

            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            var cache = connection
                .ExecuteScalar<string>(SQL);

            if (cache == null)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SourceQuickBooksExportSettings>(cache, JsonSettingsProvider.GetSettings());
        }

        /// <summary>
        /// Raw column values go straight to the document constructor, one document per
        /// TagSourceInstance row in TimelineID order.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceDocument> GetTagSourceInstanceDocuments(CancellationToken cancellationToken)
        {
            const string SQL = @"
SELECT
  TimelineID,
  TagSourceInstanceTypeID,
  Data
FROM
  TagSourceInstance
ORDER BY
  TimelineID
";
            using var connection = OpenConnection(cancellationToken);

            // Because this is an iterator, the connection and reader are disposed only when
            // enumeration completes or the enumerator is disposed.
            using var reader = connection.ExecuteReader(SQL);

            while (reader.Read())
            {
                yield return new SourceTagSourceInstanceDocument(
                    timelineId: reader[0],
                    tagSourceInstanceTypeId: reader[1],
                    data: reader[2]);

                // The check runs after each yield, so cancellation is seen when the consumer asks
                // for the next row.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Rows are ordered by timeline and then by type, so entries of the same timeline arrive
        /// together.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceCacheDocument> GetTagSourceInstanceCacheDocuments(CancellationToken cancellationToken)
        {
            const string SQL = @"
SELECT
  tsic.TimelineID,
  tsic.TagSourceInstanceTypeID,
  tsic.CachedData
FROM
  TagSourceInstanceCache tsic
ORDER BY
  tsic.TimelineID,
  tsic.TagSourceInstanceTypeID
";
            using var connection = OpenConnection(cancellationToken);

            using var reader = connection.ExecuteReader(SQL);

            while (reader.Read())
            {
                yield return new SourceTagSourceInstanceCacheDocument(
                    timelineId: reader[0],
                    tagSourceInstanceTypeId: reader[1],
                    cachedData: reader[2]);

                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Yields one server per HttpAuthentication row, passing the five raw column values to the
        /// constructor in query order.
        /// </summary>
        public IEnumerable<SourceServer> GetServers(CancellationToken cancellationToken)
        {
            const string SQL = @"
SELECT
  ClientKey,
  ClientName,
  ClientSecret,
  StatusTracker_Info,
  Address
FROM
  HttpAuthentication
";
            using var connection = OpenConnection(cancellationToken);

            using var reader = connection.ExecuteReader(SQL);

            while (reader.Read())
            {
                yield return new SourceServer(
                    clientKey: reader[0],
                    clientName: reader[1],
                    clientSecret: reader[2],
                    statusTrackerInfo: reader[3],
                    address: reader[4]);

                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Reads only the AuthCookie column of the table GetServers reads, wrapping each value in
        /// its own document.
        /// </summary>
        public IEnumerable<SourceServerDocument> GetServerAuthCookies(CancellationToken cancellationToken)
        {
            const string SQL = @"
SELECT
  AuthCookie
FROM
  HttpAuthentication
";
            using var connection = OpenConnection(cancellationToken);

            using var reader = connection.ExecuteReader(SQL);

            while (reader.Read())
            {
                yield return new SourceServerDocument(
                    authCookie: reader[0]);

                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Only TagSourceInstance rows of type 2 are joined, and only timelines whose SequenceId is
        /// 1 are read.
        /// </summary>
        public IEnumerable<SourceTimelineShare> GetTimelineShares(CancellationToken cancellationToken)
        {
            const string SQL = @"
SELECT
  t.TimelineID,
  tag_ts.Data
FROM
  [Timeline] AS t
  JOIN [TagSourceInstance] AS tag_ts ON t.TimelineID = tag_ts.TimelineID AND tag_ts.TagSourceInstanceTypeID = 2
WHERE
  t.SequenceId = 1
";
            // ToArray loads every timeline before this method opens its own connection, so each
            // row's key lookup is an in-memory search.
            var timelines = GetTimelines(cancellationToken).ToArray();

            using var connection = OpenConnection(cancellationToken);

            using var reader = connection.ExecuteReader(SQL);

            while (reader.Read())
            {
                // A null Data is deserialized from an empty string, which yields null and leaves
                // ServerId at 0.
                var share = new SourceTimelineShare(
                    timelineId: reader[0],
                    data: reader[1]);
                // The data are the server tag source's settings; the timeline is the one of the share's id.
                share.ServerId = JsonConvert.DeserializeObject<SourceServerTagSourceSettings>(share.Data ?? string.Empty, JsonSettingsProvider.GetSettings())?.ServerId ?? 0;
                // The key stays null when no loaded timeline has the share's id.
                share.TimelineKey = timelines.FirstOrDefault(x => x.Id == share.TimelineId)?.Key;
                yield return share;

                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// The LIKE pattern matches identifiers that start with the literal text FbDaily|| (for
        /// example FbDaily||x) and have a non-null cache.
        /// </summary>
        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetFreshBooksDailyTimeEntryPerProjectDocuments(CancellationToken cancellationToken)
        {
            const string SQL = @"
SELECT
  t.Identifier,
  t.Cache
FROM
  [Timeline] AS t
WHERE
  t.Identifier LIKE 'FbDaily||%'
  AND t.Cache is not null
";
            using var connection = OpenConnection(cancellationToken);

            using var reader = connection.ExecuteReader(SQL);

            while (reader.Read())
            {
                yield return new SourceFreshBooksDailyTimeEntryPerProjectDocument(
                    timelineIdentifier: reader[0],
                    cache: reader[1]);

                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Returns null both when no sequence has the given name and when its Value is null.
        /// </summary>
        public int? GetSequenceValue(string sequenceName, CancellationToken cancellationToken)
        {
            using var _ = OperationScope.Begin("LoadSourceData", null);

            const string SQL = @"
SELECT
  seq.Value
FROM
  UserSequences AS seq
WHERE
  seq.Name = @name
";
            using var connection = OpenConnection(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // The anonymous object binds sequenceName to the @name parameter instead of
            // concatenating it into the SQL.
            return connection.ExecuteScalar<int?>(SQL, new { name = sequenceName });
        }

        /// <summary>
        /// The caller owns the returned open connection and must dispose it; the operation scope
        /// ends when this method returns, so it covers only creating and opening the connection.
        /// </summary>
        private SqlCeConnection OpenConnection(CancellationToken cancellationToken)
        {
            using var _ = OperationScope.Begin("InitializeSourceDatabase", null);

            cancellationToken.ThrowIfCancellationRequested();

            // The connection string is the connectionString field of this class, so every reader
            // here reads from the same database.
            var connection = new SqlCeConnection(connectionString);

            connection.Open();

            return connection;
        }
    }
}
