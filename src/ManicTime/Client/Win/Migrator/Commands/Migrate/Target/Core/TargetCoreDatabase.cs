/*
 * Writes migrated data into the target database through a transaction the caller passes in. It
 * reads and updates change-log documents and creates environment and view-timeline documents. It
 * inserts rows into the content table and change table that belong to a change-log key, and it
 * stores sequence values. No method here commits or rolls back the transaction, so grouping these
 * writes is left to the caller. A change row points at content through its contentId.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins;
using ManicTime.Client.Win.Migrator.Infrastructure;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Services;
using Shared.Storage.DocumentDb;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public partial class TargetCoreDatabase
    {
        /// <summary>
        /// Document store that holds change logs, environment documents and view timelines.
        /// </summary>
        private readonly SqlDocumentDatabase _documentDatabase;
        /// <summary>
        /// Builds the per-change-log content table objects used for raw row inserts.
        /// </summary>
        private readonly ISqlTimelineDatabaseProvider _databaseProvider;

        public async Task<SqlChangeLog> GetChangeLogAsync(IDatabaseTransaction transaction,
            string changeLogKey,
            CancellationToken cancellationToken)
        {
            using (OperationScope.Begin(nameof(GetChangeLogAsync), null))
            {
                var logs = await _documentDatabase.GetAsync<ChangeLogDto>(transaction, DocumentQuery.All
                    .ForPartitions(changeLogKey),
                    cancellationToken).ConfigureAwait(false);

                // SingleOrDefault gives null when the partition holds no change-log document and
                // throws when it holds more than one, so each change-log key is expected to map to
                // at most one document.
                return SqlChangeLog.FromDto(logs.SingleOrDefault());
            }
        }

        public async Task<SqlChangeLog> UpdateChangeLogAsync(IDatabaseTransaction transaction,
            SqlChangeLog changeLog,
            CancellationToken cancellationToken)
        {
            using (OperationScope.Begin(nameof(UpdateChangeLogAsync), null))
            {
                // The returned change log is rebuilt from what UpdateAsync hands back, not from
                // the argument, so callers get the stored state.
                var log = await _documentDatabase.UpdateAsync(transaction, changeLog.ToDto(), cancellationToken).ConfigureAwait(false);
                return SqlChangeLog.FromDto(log);
            }
        }

        public Task CreateEnvironmentDocumentAsync(IDatabaseTransaction transaction, string environmentId,
            CancellationToken cancellationToken)
        {
            using (OperationScope.Begin(nameof(CreateEnvironmentDocumentAsync), null))
            {
                return _documentDatabase.CreateAsync(transaction, new EnvironmentDocument
                    {
                        EnvironmentId = environmentId
                    },
                    cancellationToken);
            }
        }

        public Task<ViewTimeline> CreateViewTimelineAsync(IDatabaseTransaction transaction,
            SourceTimeline sourceTimeline, string timelineKey,
            MigrationInfo migrationInfo,
            CancellationToken cancellationToken)
        {
            // The plugin helper supplies the view timeline's key, source address, schema name and
            // properties. When it returns false, no document is written and the task yields null,
            // so callers must handle a null timeline.
            if (!TimelinePluginsHelper.MigrateTargetValues(sourceTimeline, timelineKey, migrationInfo, out var viewTimelineKey,
                out var sourceAddress, out var schemaName, out var properties))
                return Task.FromResult<ViewTimeline>(null);

            using (OperationScope.Begin(nameof(CreateViewTimelineAsync), null))
            {
                // Display name, order, source type and update interval are copied unchanged from
                // the source timeline. BaseSchemaName comes from the source's generic type name,
                // while SchemaName comes from the helper.
                var timeline = new ViewTimeline()
                {
                    TimelineKey = viewTimelineKey,
                    SchemaName = schemaName,
                    BaseSchemaName = sourceTimeline.GenericTypeName,
                    DisplayName = sourceTimeline.DisplayName,
                    DisplayOrder = sourceTimeline.DisplayOrder,
                    SourceType = sourceTimeline.SourceTypeName,
                    SourceAddress = sourceAddress,
                    UpdateInterval = sourceTimeline.UpdateInterval,
                    Properties = properties,
                };

                return _documentDatabase.CreateAsync(transaction, timeline, cancellationToken);
            }
        }

        public Task CreateContentRowAsync(IDatabaseTransaction transaction, string changeLogKey, int contentId,
            byte[] content, CancellationToken cancellationToken)
        {
            using (OperationScope.Begin(nameof(CreateContentRowAsync), null))
            {
                // The content table is chosen by changeLogKey, and one row of contentId and
                // content bytes is added to it.
                var table = _databaseProvider.CreateTimelineContentTable(changeLogKey);
                return transaction.CreateDbRowsAsync(table, new[]
                {
                    DbRow.Create(contentId, content)
                }, cancellationToken);
            }
        }

        public Task CreateChangeRowAsync(IDatabaseTransaction transaction, string changeLogKey, int lastSequence,
            int contentId,
            CancellationToken cancellationToken)
        {
            using (OperationScope.Begin(nameof(CreateChangeRowAsync), null))
            {
                // Only the table name is built into the SQL text, derived from changeLogKey.
                // Sequence and ContentId go in as parameters, and the contentId should match a row
                // written by CreateContentRowAsync.
                var sql = $@"insert into {EntityNameHelper.GetChangeTableName(changeLogKey)} (Sequence, ContentId) values (@Sequence, @ContentId);";
                return transaction.ExecuteAsync(sql,
                    new DbQueryParameter[]
                    {   
                        DbQueryParameter.Create("Sequence", lastSequence),
                        DbQueryParameter.Create("ContentId", contentId),
                    }, cancellationToken);
            }
        }

        public async Task SetSequenceAsync(IDatabaseTransaction transaction,
            string name, int value,
            CancellationToken cancellationToken)
        {
            // ExecuteAsync's result is used as the number of matched rows, which decides whether
            // the fallback below runs.
            var count = await transaction.ExecuteAsync(@"update MTSequence set Value = @Value where Name = @Name",
                new DbQueryParameter[]
                {
                    DbQueryParameter.Create("Name", name),
                    DbQueryParameter.Create("Value", value),
                }, cancellationToken).ConfigureAwait(false);

            // The name is looked up in MTSequence first. For example, a name with no MTSequence
            // row gives a count of 0, so the Sequence column of the StreamChangeLog row with that
            // name is set instead. If neither table has the name, nothing changes and no error is
            // raised.
            if (count == 0)
                await transaction.ExecuteAsync(@"update StreamChangeLog set Sequence = @Value where Name = @Name",
                    new DbQueryParameter[]
                    {
                        DbQueryParameter.Create("Name", name),
                        DbQueryParameter.Create("Value", value),
                    }, cancellationToken).ConfigureAwait(false);
        }
    }
}
