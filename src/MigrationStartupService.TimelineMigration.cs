using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;

internal partial class MigrationStartupService : IStartupService
{
    private async Task<Tuple<ChangeLog, EntityKeyItem[]>> MigrateTimelineAsync(
        Timeline timeline,
        IDatabaseTransaction transaction,
        CancellationToken cancellationToken,
        int activityCount,
        int totalActivityCount,
        SourceTimeline sourceTimeline,
        Dictionary<int, int> activityChangeIds)
    {
        var arguments = new MigrationArguments();
        arguments.Owner = this;
        arguments.CancellationToken = cancellationToken;
        arguments.Timeline = timeline;
        arguments.Transaction = transaction;

        using (OperationScope.Begin(StringTable.Get(20710), null))
        {
            var context = new MigrationContext();
            context.Arguments = arguments;

            Logger.Info(StringTable.Get(20639) + timeline.Schema.Name);

            // A timeline with no activities returns null, so the caller gets no change log and no
            // entity keys.
            if (activityCount == 0)
                return null;

            // The child's share of overall progress scales with this timeline's part of all
            // activities; for example, 250 of 1000 activities gets a quarter of the migration's
            // share.
            context.Progress = progressReport.GetReporter(activityCount, CompletionPercent * activityCount / totalActivityCount);

            var changeLog = await targetCoreDatabase
                .GetChangeLogAsync(transaction, timeline.Id, cancellationToken)
                .ConfigureAwait(false);

            var folderChangeIds = new Dictionary<int, int>();
            var groupChangeIds = new Dictionary<int, int>();
            var groupListChangeIds = new Dictionary<int, int>();
            var names = new Dictionary<int, string>();
            // Group keys match without regard to case, but group list keys use the default
            // case-sensitive comparer.
            var groupKeyChangeIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var groupListKeyChangeIds = new Dictionary<string, int>();

            context.ChangeLog = changeLog;
            context.PendingChanges = new List<Change>();
            context.EntityKeyItems = new List<EntityKeyItem>();
            context.LastContentId = 0;
            context.WrittenCount = 0;

            Action<Change> addChange = context.AddChange;

            var oldChanges = BuildChanges(
                sourceTimeline.GetSchemaName(),
                timeline.Schema,
                folderChangeIds,
                groupChangeIds,
                names,
                groupKeyChangeIds,
                cancellationToken);

            var firstOld = oldChanges.FirstOrDefault();
            // Sequences are tracked from the first and last changes in list order, while the
            // version is the maximum across the list, so out-of-order versions still give the
            // highest.
            RandomSequence sequenceOfFirst = firstOld == null ? null : firstOld.Sequence;
            var lastOld = oldChanges.LastOrDefault();
            RandomSequence sequenceOfLast = lastOld == null ? null : lastOld.Sequence;
            var maxChangeVersion = oldChanges.Any() ? oldChanges.Max(c => c.Version) : 0;
            oldChanges.Each(addChange);

            var newChanges = BuildFolderChanges(
                sourceTimeline.GetSchemaName(),
                sourceTimeline.TimelineId,
                folderChangeIds,
                sequenceOfLast,
                maxChangeVersion,
                cancellationToken);

            if (sequenceOfFirst == null)
            {
                var firstNew = newChanges.FirstOrDefault();
                sequenceOfFirst = firstNew == null ? null : firstNew.Sequence;
            }
            var lastNew = newChanges.LastOrDefault();
            // When there are no new changes, the last sequence from the key changes is kept.
            sequenceOfLast = (lastNew == null ? null : lastNew.Sequence) ?? sequenceOfLast;

            // When there are no new changes, the version from the key changes is kept; it is 0
            // when both lists are empty.
            maxChangeVersion = newChanges.Any() ? newChanges.Max(c => c.Version) : maxChangeVersion;

            newChanges.Each(addChange);

            var activityScope = OperationScope.Begin(StringTable.Get(20614), null);
            Task writeTask = null;
            try
            {
                using (var activityBatches = sourceDatabaseReader
                    .GetActivities(sourceTimeline.TimelineId, cancellationToken)
                    .Batch(IntConstants.Get(17))
                    .GetEnumerator())
                {
                    while (activityBatches.MoveNext())
                    {
                        var activities = activityBatches.Current;
                        // The scope opened after the previous batch covers reading the next batch
                        // from the source, so it is closed once that batch is in hand and reopened
                        // after the write starts.
                        activityScope.Dispose();
                        activityScope = null;

                        using (OperationScope.Begin(StringTable.Get(20660), null))
                        {
                            var changeList = BuildChanges(
                                sourceTimeline.GetSchemaName(),
                                timeline.Schema,
                                activities,
                                folderChangeIds,
                                groupChangeIds,
                                groupListChangeIds,
                                names,
                                groupKeyChangeIds,
                                groupListKeyChangeIds,
                                activityChangeIds,
                                sequenceOfLast,
                                maxChangeVersion,
                                cancellationToken);

                            // The first sequence is taken from activities only when neither key
                            // changes nor folder changes produced any entry.
                            if (sequenceOfFirst == null)
                                sequenceOfFirst = changeList.FirstOrDefault()?.Sequence;
                            // Each batch carries the last sequence and highest version forward so
                            // the next batch continues after them; a batch whose activities were
                            // all skipped carries them on unchanged.
                            sequenceOfLast = changeList.LastOrDefault()?.Sequence ?? sequenceOfLast;

                            maxChangeVersion = changeList.Select(c => c.Version).DefaultIfEmpty(maxChangeVersion).Max();
                            changeList.Each(addChange);
                        }

                        using (OperationScope.Begin(StringTable.Get(20666), null))
                        {
                            // Wait for the previous batch's write before starting another, so two
                            // writes never work on the shared pending list at once.
                            if (writeTask != null)
                                await writeTask.ConfigureAwait(false);
                        }

                        // Start the write of this batch in the background so the next batch can be
                        // read and built while it runs; only one write is ever in flight, because
                        // the previous one was awaited just above.
                        writeTask = Task.Run(context.WriteChangesAsync, cancellationToken);
                        activityScope = OperationScope.Begin(StringTable.Get(20614), null);
                    }
                }
            }
            catch
            {
                // A failed read or build first waits for the write in flight, so it never runs on
                // after its transaction is given up; its own error is observed and this one thrown.
                if (writeTask != null)
                    await writeTask.ContinueWith(x => x.Exception).ConfigureAwait(false);
                throw;
            }
            finally
            {
                // The scope may still be open when the loop ends or an exception leaves it; it is
                // null only while a batch is being processed.
                activityScope?.Dispose();
            }

            using (OperationScope.Begin(StringTable.Get(20666), null))
            {
                // The last batch's write is still running when the loop ends and must finish
                // before the final save reads the pending changes.
                if (writeTask != null)
                    await writeTask.ConfigureAwait(false);
            }

            using (OperationScope.Begin(StringTable.Get(20723), null))
            {
                // Final save with the flag set to true, which flushes whatever the background
                // writes left pending; the last content id it returns sets the sequence below.
                var saved = await SaveChangesAsync(
                        transaction,
                        context.PendingChanges,
                        context.LastContentId,
                        context.ChangeLog.Schema,
                        context.ChangeLog.ChangeLog.Id,
                        true,
                        cancellationToken)
                    .ConfigureAwait(false);
                context.LastContentId = saved.Item1;
            }

            context.Progress(activityCount);

            // The change log range is updated only when at least one change was built; otherwise
            // the stored log stays as it was.
            if (sequenceOfFirst != null)
            {
                var updatedChangeLog = new SqlChangeLog(
                    context.ChangeLog.ChangeLog
                        .WithSequenceRange(sequenceOfFirst, sequenceOfLast, null)
                        .WithLastChangeId(maxChangeVersion),
                    context.ChangeLog.Schema);

                context.ChangeLog = await targetCoreDatabase
                    .UpdateChangeLogAsync(transaction, updatedChangeLog, cancellationToken)
                    .ConfigureAwait(false);
            }

            // The sequence is set only when the final save reports a positive last content id.
            if (context.LastContentId > 0)
            {
                await targetCoreDatabase
                    .SetSequenceAsync(
                        transaction,
                        TargetCoreDatabase.GetContentSequenceName(context.ChangeLog.ChangeLog.Id),
                        context.LastContentId,
                        cancellationToken)
                    .ConfigureAwait(false);
            }

            return Tuple.Create(context.ChangeLog.ChangeLog, context.EntityKeyItems.ToArray());
        }
    }
}
