/*
 * Reads four tables from the SQL Server Compact source database as lazy sequences of migration
 * objects. Each method is an iterator that opens a logging scope and a connection through
 * OpenConnection, runs its query with ExecuteQuery and yields one object per row, mapping columns
 * by position. Because execution is deferred, nothing runs until the first MoveNext, and the scope
 * and connection stay open until the caller finishes enumerating or disposes the enumerator. The
 * two document tables keep a JSON body in column 0, which Newtonsoft.Json deserializes before key
 * fields are set from later columns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using Autofac;
using Oblatix.ManicTime.Shared.Database;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Tag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Tag.Document;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Tag.Document.Record;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// The caller must enumerate the result for any query to run, and may enumerate it only
        /// once per call, since each call opens its own connection.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceDocument> ReadAllTagSourceInstanceDocuments(
            CancellationToken ct)
        {
            var query =
                @"SELECT * FROM TagSourceInstanceDocument t";

            using IDisposable logging =
                OperationScope.Begin($"Reading {nameof(SourceTagSourceInstanceDocument)} from source database...", null);
            using SqlCeConnection connection = OpenConnection(ct);
            var tagSourceInstanceDocuments = connection
                .ExecuteQuery(query);

            foreach (object[] fields in tagSourceInstanceDocuments)
            {
                // Column 0 holds the JSON body; TagSource and DocumentId are then taken from columns 1 and
                // 2, overwriting whatever the JSON set. This relies on the column order of "SELECT
                // *".
                SourceTagSourceInstanceDocument document = JsonConvert
                    .DeserializeObject<SourceTagSourceInstanceDocument>((string)fields[0]);

                document.TagSource = fields[1].ToEnum<TagSourceType>();
                // Column 2 arrives boxed as a long, so it has to be unboxed as long before
                // narrowing to int; casting the boxed value straight to int throws
                // InvalidCastException.
                document.DocumentId = (int)(long)fields[2];

                yield return document;
            }
        }

        public IEnumerable<SourceTagSourceInstanceCacheDocument> ReadAllTagSourceInstanceCacheDocuments(
            CancellationToken ct)
        {
            string query = "SELECT * FROM TagSourceInstanceCacheDocument t";

            using IDisposable logging =
                OperationScope.Begin($"Reading {nameof(SourceTagSourceInstanceCacheDocument)} from source database...", null);
            using SqlCeConnection connection = OpenConnection(ct);
            // Cancellation is checked once, after the connection opens and before the query runs;
            // rows are not checked while they are yielded.
            ct.ThrowIfCancellationRequested();
            using IEnumerator<object[]> cachedInstances = connection.ExecuteQuery(query).GetEnumerator();
            while (cachedInstances.MoveNext())
            {
                SourceTagSourceInstanceCacheDocument document = JsonConvert
                    .DeserializeObject<SourceTagSourceInstanceCacheDocument>((string)cachedInstances.Current[0]);

                document.TagSource = cachedInstances.Current[1].ToEnum<TagSourceType>();
                // Unlike DocumentId in the method above, this key is kept as a long.
                document.Id = (long)cachedInstances.Current[2];

                yield return document;
            }
        }

        public IEnumerable<SourceServer> ReadAllServer(CancellationToken ct)
        {
            string query = "SELECT * FROM Server;";

            using IDisposable logging = OperationScope.Begin("Reading Server from source database...", null);
            using SqlCeConnection connection = OpenConnection(ct);
            ct.ThrowIfCancellationRequested();
            using IEnumerator<object[]> servers = connection.ExecuteQuery(query).GetEnumerator();
            // Columns map by position in the table's own order: columns 2 and 3 may be DBNull and
            // go through ToNullable, columns 1, 4 and 5 are cast directly, and column 6 is stored
            // as a short that becomes ApproveServerTagsType.
            while (servers.MoveNext())
                yield return new SourceServer
                {
                    ComputerName = (string)servers.Current[0],
                    Created = (DateTime)servers.Current[1],
                    Changed = servers.Current[2].ToNullable<DateTime>(),
                    Renamed = servers.Current[3].ToNullable<DateTime>(),
                    LastMergeFrom = (DateTime)servers.Current[4],
                    LastMergeTo = (DateTime)servers.Current[5],
                    ApprovingType = (ApproveServerTagsType)(short)servers.Current[6],
                };
        }

        public IEnumerable<SourceServerDocument> AllServerDocuments(CancellationToken ct)
        {
            // Listing the columns explicitly fixes their positions at 0 for FileName and 1 for
            // Body, whatever the table layout.
            var query =
                @"
                SELECT
                  [FileName], 
                  [Body] 
                FROM 
                  [ServerDocument]";

            using IDisposable logging =
                OperationScope.Begin("Reading ServerDocument from source database...", null);
            using SqlCeConnection connection = OpenConnection(ct);
            using IEnumerator<object[]> serverDocuments = connection.ExecuteQuery(query).GetEnumerator();

            while (serverDocuments.MoveNext())
            {
                // Only FileName and Metadata.ManicTimeVersion come from the row; the Body column
                // fills ManicTimeVersion, and Content is always a new empty Content.
                var serverDocument = new SourceServerDocument
                {
                    FileName = (string)serverDocuments.Current[0],
                    Document = new Document
                    {
                        Metadata = new Metadata
                        {
                            ManicTimeVersion = (string)serverDocuments.Current[1]
                        },
                        Content = new Content(),
                    },
                };

                yield return serverDocument;
            }
        }
    }
}
