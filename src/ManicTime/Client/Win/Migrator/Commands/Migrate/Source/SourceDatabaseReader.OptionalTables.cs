/*
 * Reads three optional kinds of data from the source SQL CE database: server documents, timeline
 * shares and FreshBooks daily entries per project. Each method opens an operation scope and its
 * own connection, runs one SELECT through QueryIfTableExists and turns each row into a source
 * object. The methods are iterators, so no connection opens and no query runs until the caller
 * starts enumerating. The scope and connection stay open until enumeration ends or the enumerator
 * is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using Oblatix.ManicTime.Shared.Database;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Infrastructure;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceServerDocument> GetServerDocuments(CancellationToken cancellationToken)
        {
            // Because of yield return, these using blocks are disposed only when the caller's
            // foreach finishes or stops early, not when this method returns.
            using (IDisposable console = OperationScope.Begin("Loading server database...", null))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                // Cancellation is checked here, after the connection opens and before the query
                // runs, and not again for each row.
                cancellationToken.ThrowIfCancellationRequested();
                const string query = @"SELECT [DocumentId], [Content], [Type], [DocumentVersion], [LastWriteTime]
FROM [Documents]
";
                foreach (object[] record in connection.QueryIfTableExists(query))
                {
                    // Only Content (column 1) is deserialized into the document, and LastWriteTime
                    // (column 4) is applied afterwards.
                    SourceServerDocument document = JsonConvert.DeserializeObject<SourceServerDocument>(record[1].GetAsString());
                    // The database value goes through FromDatabaseDateTime before SetProperties
                    // receives it.
                    document.SetProperties(DateTimeHelper.FromDatabaseDateTime(record[4]));
                    yield return document;
                }
            }
        }

        public IEnumerable<SourceTimelineShare> GetTimelinesSharing(CancellationToken cancellationToken)
        {
            using (IDisposable console = OperationScope.Begin("Loading timeline shares...", null))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                const string query = @"SELECT [TimelineShareId], [TimelineId], [SharedWithEmail], [SharerUserId], [CreatedOn], [ViewedOn]
FROM [TimelineShares]
";
                foreach (object[] record in connection.QueryIfTableExists(query))
                {
                    // SharerUserId, CreatedOn and ViewedOn use nullable conversions, so a row with
                    // those columns empty still produces a share.
                    yield return new SourceTimelineShare
                    {
                        TimelineShareId = record[0].GetAsInt(),
                        TimelineId = record[1].GetAsInt(),
                        SharedWithEmail = record[2].GetAsString(),
                        SharerUserId = record[3].GetAsNullableInt(),
                        CreatedOn = record[4].GetAsNullableDateTime(),
                        ViewedOn = record[5].GetAsNullableDateTime(),
                    };
                }
            }
        }

        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetFreshBooksDailyTimeEntryPerProject(
            CancellationToken cancellationToken)
        {
            using (IDisposable console = OperationScope.Begin("Loading FreshBooks database...", null))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                const string query = @"SELECT [DocumentId], [Document], [Created], [Modified]
FROM [FreshBooksDailyTimeEntryPerProject]
";
                foreach (object[] record in connection.QueryIfTableExists(query))
                {
                    SourceFreshBooksDailyTimeEntryPerProjectDocument document =
                        JsonConvert.DeserializeObject<SourceFreshBooksDailyTimeEntryPerProjectDocument>(
                            record[1].GetAsString());
                    // These column values are assigned after deserialization, so they replace any
                    // Created or Modified value that came from the JSON.
                    document.Created = DateTimeHelper.FromDatabaseDateTime(record[2]);
                    document.Modified = DateTimeHelper.FromDatabaseDateTime(record[3]);
                    yield return document;
                }
            }
        }
    }
}
