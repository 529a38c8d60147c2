using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Services;
using Shared.Storage.DocumentDb;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    /// <summary>
    /// The target's core documents: the environment, the view timelines, the database settings and
    /// the change logs, which it creates as the timeline service.
    /// </summary>
    public partial class TargetCoreDatabase : ITimelineService
    {
        public TargetCoreDatabase(SqlDocumentDatabase documentDatabase, ISqlTimelineDatabaseProvider databaseProvider)
        {
            _documentDatabase = documentDatabase;
            _databaseProvider = databaseProvider;

            // A change log's document sits in the partition of its key and keeps its document key,
            // so an update replaces it.
            _documentDatabase.Configure(DocumentConfiguration.Create<ChangeLogDto>()
                .UsesKeyProperty(x => x.Key, false)
                .UsesGroupKey(x => x.Id, x => x)
                .AddBeforeSaveHandler((x, metadata) =>
                {
                    x.Key = metadata.Key;
                    return x;
                }));
            _documentDatabase.Configure(DocumentConfiguration.Create<EnvironmentDocument>());
            _documentDatabase.Configure(DocumentConfiguration.Create<ViewTimeline>()
                .UsesKeyProperty(x => x.TimelineId, false)
                .AddBeforeSaveHandler((x, metadata) =>
                {
                    x.TimelineId = metadata.Key;
                    x.Timestamp = metadata.Timestamp;
                    x.UpdatedUtcTime = metadata.StorageTimeUtc;
                    return x;
                }));
        }

        /// <summary>
        /// The name of the counter of a change log's content rows.
        /// </summary>
        public static string GetContentSequenceName(string changeLogKey)
        {
            return string.Concat(StringTable.Get(20565), changeLogKey, StringTable.Get(20551));
        }

        /// <summary>
        /// Creates the change log under a new key: its document, its change and content tables and
        /// the counter of its content rows, at 0.
        /// </summary>
        public async Task<Timeline> CreateTimelineAsync(IDatabaseTransaction transaction, string viewTimelineKey, string schemaName,
            CancellationToken cancellationToken)
        {
            using (OperationScope.Begin(nameof(CreateTimelineAsync), null))
            {
                var timeline = new Timeline(Guid.NewGuid().ToString(), ChangeLogSchemas.Get(schemaName));
                await _documentDatabase.CreateAsync(transaction,
                    new SqlChangeLog(new ChangeLog(0, timeline.Id, viewTimelineKey, null, null, null, 0), timeline.Schema).ToDto(),
                    cancellationToken).ConfigureAwait(false);
                await _databaseProvider.CreateTimelineTablesAsync(transaction, timeline.Id, cancellationToken).ConfigureAwait(false);
                await transaction.ExecuteAsync("insert into MTSequence (Name, Value) values (@Name, @Value)",
                    new[]
                    {
                        DbQueryParameter.Create("Name", GetContentSequenceName(timeline.Id)),
                        DbQueryParameter.Create("Value", 0),
                    }, cancellationToken).ConfigureAwait(false);
                return timeline;
            }
        }

        /// <summary>
        /// The source database's settings, as one document.
        /// </summary>
        public Task SaveDatabaseSettings(IDatabaseTransaction transaction, Dictionary<string, object> settings,
            CancellationToken cancellationToken)
        {
            return _documentDatabase.CreateAsync(transaction, new DatabaseSettings { Settings = settings }, cancellationToken);
        }

        public class DatabaseSettings
        {
            public Dictionary<string, object> Settings { get; set; }
        }
    }
}
