using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Changes per content row of a change log.
    /// </summary>
    private const int ChangesPerContentRow = 100;

    /// <summary>
    /// Writes the settings, the QuickBooks export settings and the environment document.
    /// </summary>
    private async Task InitializeAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        // The settings step fills the server map that the timelines read.
        await MigrateSettingsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateQuickBooksSettingsAsync(cancellationToken).ConfigureAwait(false);
        await MigrateLastActiveTagAsync(cancellationToken).ConfigureAwait(false);
        using (var transaction = await sqlDatabase.BeginTransaction(cancellationToken).ConfigureAwait(false))
        {
            await targetCoreDatabase.CreateEnvironmentDocumentAsync(transaction, deviceInfoReader.GetEnvironmentId(), cancellationToken).ConfigureAwait(false);
            transaction.Commit();
        }
    }

    /// <summary>
    /// Makes a view timeline of each source timeline, keyed by the source timeline's key, and maps
    /// the source timeline to it; a timeline that its plugin helper refuses is left out.
    /// </summary>
    private async Task ReadTimelinesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (OperationScope.Begin("Reading timelines", null))
        using (var transaction = await sqlDatabase.BeginTransaction(cancellationToken).ConfigureAwait(false))
        {
            foreach (var sourceTimeline in sourceDatabaseReader.GetTimelines(cancellationToken))
            {
                var viewTimeline = await targetCoreDatabase.CreateViewTimelineAsync(transaction, sourceTimeline, sourceTimeline.Key, migrationInfo, cancellationToken).ConfigureAwait(false);
                if (viewTimeline != null)
                    migrationInfo.SourceTimelineIdToTargetTimelineMap[sourceTimeline.Id] = viewTimeline;
            }

            transaction.Commit();
        }
    }

    /// <summary>
    /// Writes the change log of each mapped timeline, the application timeline first, each in a
    /// transaction of its own.
    /// </summary>
    private async Task MigrateChangeLogsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        var sourceTimelines = OrderTimelines(sourceDatabaseReader.GetTimelines(cancellationToken)
            .Where(x => migrationInfo.SourceTimelineIdToTargetTimelineMap.ContainsKey(x.Id))).ToArray();
        var activityCounts = sourceTimelines.ToDictionary(x => x.Id, x => sourceDatabaseReader.CountActivities(x.Id, cancellationToken));
        // The application timeline's activity change ids, which the timelines after it refer to.
        var pageIndexes = new Dictionary<int, int>();

        foreach (var sourceTimeline in sourceTimelines)
        {
            using (var transaction = await sqlDatabase.BeginTransaction(cancellationToken).ConfigureAwait(false))
            {
                var timeline = await timelineService.CreateTimelineAsync(transaction,
                    migrationInfo.SourceTimelineIdToTargetTimelineMap[sourceTimeline.Id].TimelineKey, sourceTimeline.GetSchemaName(),
                    cancellationToken).ConfigureAwait(false);
                var migrated = await MigrateTimelineAsync(timeline, transaction, cancellationToken, activityCounts[sourceTimeline.Id],
                    activityCounts.Values.Sum(), sourceTimeline, pageIndexes).ConfigureAwait(false);

                // A timeline with no activities gives null, and its change log is rolled back.
                if (migrated == null)
                    continue;

                await changeLogEntityKeyIndex.SaveAsync(transaction, migrated.Item1.Id, migrated.Item2, cancellationToken).ConfigureAwait(false);
                transaction.Commit();
                migrationInfo.TimelineIdMap[sourceTimeline.Id] = timeline.Id;
                migrationInfo.Timelines[sourceTimeline.Id] = new MigratedTimeline(timeline.Id,
                    migrationInfo.SourceTimelineIdToTargetTimelineMap[sourceTimeline.Id].TimelineKey, sourceTimeline.DisplayName, sourceTimeline.GetSchemaName());
            }
        }

        // The steps below read the timeline maps.
        await MigrateRecentSearchesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateTagSourcesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateTimesheetsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Writes the group with the given id, after its folder, returning false when the source lacks
    /// it. A group whose folder cannot be written is written without one. Groups are written once
    /// per key: a group whose key is written already takes that change.
    /// </summary>
    private bool TryAddGroupChange(
        string timelineKey,
        ChangeLogSchema changeLogSchema,
        int groupId,
        Dictionary<int, int> folderChangeIds,
        Dictionary<int, int> groupChangeIds,
        Dictionary<int, string> names,
        Dictionary<int, SourceGroup> groups,
        Dictionary<int, SourceFolder> folders,
        List<Change> changes,
        Dictionary<string, int> groupKeyChangeIds,
        ref RandomSequence random,
        ref int changeId)
    {
        SourceGroup group;

        if (!groups.TryGetValue(groupId, out group))
        {
            // Not loaded here means either written already, or missing from the source.
            return groupChangeIds.ContainsKey(groupId);
        }

        if (group.FolderId.HasValue
            && !TryAddFolderChange(timelineKey, group.FolderId.Value, folderChangeIds, folders, changes, ref random, ref changeId))
        {
            group = group.WithoutFolder();
        }

        var values = group.CreateValues(folderChangeIds);
        var groupKey = values.GetValue<string>(changeLogSchema.GetKey(EntityTypes.Group).PropertyName);

        groups.Remove(group.Id);
        names[group.Id] = group.DisplayName;

        if (groupKeyChangeIds.TryGetValue(groupKey, out var existingChangeId))
        {
            groupChangeIds[group.Id] = existingChangeId;
            return true;
        }

        random = random.Next();
        var change = ChangeLogCreator.CreateChange(random, EntityTypes.Group, ++changeId, values);

        changes.Add(change);
        groupKeyChangeIds[groupKey] = change.Id;
        groupChangeIds[group.Id] = change.Id;

        return true;
    }

    /// <summary>
    /// Writes the pending changes in whole chunks, and with drain the rest as well. What is not
    /// written stays pending, ahead of the changes added meanwhile. Gives the last content id and
    /// the number of events written.
    /// </summary>
    private async Task<Tuple<int, int>> SaveChangesAsync(IDatabaseTransaction transaction, List<Change> changes, int lastContentId,
        ChangeLogSchema schema, string changeLogKey, bool drain, CancellationToken cancellationToken)
    {
        ConcurrentQueue<Change> queue;
        lock (changes)
        {
            queue = new ConcurrentQueue<Change>(changes);
            changes.Clear();
        }

        var saved = await WriteContentRowsAsync(queue, lastContentId, drain, transaction, changeLogKey, ChangesPerContentRow, cancellationToken)
            .ConfigureAwait(false);

        lock (changes)
            changes.InsertRange(0, queue);

        return saved;
    }

    private class MigrationArguments
    {
        public MigrationStartupService Owner { get; set; }

        public CancellationToken CancellationToken { get; set; }

        public Timeline Timeline { get; set; }

        public IDatabaseTransaction Transaction { get; set; }
    }

    /// <summary>
    /// One timeline's migration: its change log, the changes waiting to be written, the entity keys
    /// of the changes, the last content id written and the events written.
    /// </summary>
    private class MigrationContext
    {
        public MigrationArguments Arguments { get; set; }

        public Action<long> Progress { get; set; }

        public SqlChangeLog ChangeLog { get; set; }

        public List<Change> PendingChanges { get; set; }

        public List<EntityKeyItem> EntityKeyItems { get; set; }

        public int LastContentId { get; set; }

        public int WrittenCount { get; set; }

        /// <summary>
        /// Queues the change and keeps its entity's key. The background write takes from the same
        /// list, hence the lock.
        /// </summary>
        public void AddChange(Change change)
        {
            lock (PendingChanges)
                PendingChanges.Add(change);

            var entityKey = CreateEntityKey(change, ChangeLog.Schema);
            if (entityKey != null)
                EntityKeyItems.Add(entityKey);
        }

        /// <summary>
        /// Writes the whole chunks of the pending changes and reports the events written.
        /// </summary>
        public async Task WriteChangesAsync()
        {
            var saved = await Arguments.Owner.SaveChangesAsync(Arguments.Transaction, PendingChanges, LastContentId, ChangeLog.Schema,
                ChangeLog.ChangeLog.Id, false, Arguments.CancellationToken).ConfigureAwait(false);
            LastContentId = saved.Item1;
            WrittenCount += saved.Item2;
            Progress(WrittenCount);
        }
    }
}
