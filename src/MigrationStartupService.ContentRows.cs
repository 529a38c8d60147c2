using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Infrastructure;
using Shared.Storage.Databases;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.Converters;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Moves whole chunks from the queue into the target in one transaction and returns the last
    /// content id written and the number of event changes written.
    /// </summary>
    private async Task<Tuple<int, int>> WriteContentRowsAsync(
        ConcurrentQueue<Change> queue, int lastContentId, bool drain,
        IDatabaseTransaction transaction,
        string changeLogKey,
        int chunkSize,
        CancellationToken cancellationToken)
    {
        int contentId = lastContentId;
        int eventCount = 0;

        List<Change[]> chunks = new List<Change[]>();

        // When not draining, a remainder smaller than chunkSize stays queued for a later call.
        // When draining, the queue is emptied and that remainder goes one change per chunk. With
        // chunkSize 100 and 250 queued that gives 100, 100, then fifty single chunks.
        while (queue.Count >= (drain ? 1 : chunkSize))
        {
            var size = queue.Count >= chunkSize ? chunkSize : 1;
            chunks.Add(queue.DequeueRange(size).ToArray());
        }

        // Conversion runs in parallel, so ordering by index restores queue order before content
        // ids are assigned.
        var contents = chunks
            .Select((changes, index) => new { index, changes })
            .AsParallel()
            .Select(x => new
            {
                x.index,
                x.changes,
                content = ChangeLogsBackupConverter.ToChangeLogBackup(x.changes)
            })
            .OrderBy(x => x.index)
            .ToArray();

        foreach (var chunk in contents)
        {
            // Content ids start at lastContentId + 1. With no chunks, lastContentId is
            // returned unchanged.
            await targetCoreDatabase.CreateContentRowAsync(transaction, changeLogKey, ++contentId,
                chunk.content, cancellationToken).ConfigureAwait(false);

            // Every chunk holds at least one change, so Last() has an element here.
            await targetCoreDatabase.CreateChangeRowAsync(transaction, changeLogKey,
                chunk.changes.Last().Id, contentId, cancellationToken).ConfigureAwait(false);

            eventCount +=
                chunk.changes.Count(x => x is Change.EventChange ||
                                         x is Change.TimelineEventChange ||
                                         x is Change.TimelineEventArchived);
        }

        return Tuple.Create(contentId, eventCount);
    }
}
