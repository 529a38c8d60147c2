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
    /// chunk id written and the number of event changes written.
    /// </summary>
    private async Task<Tuple<int, int>> MigrateChangeLogsInTransaction(
        ConcurrentQueue<Change> cq, int firstChangeLogId, bool openEnded,
        IDatabaseTransaction transaction,
        string folderName,
        int bulkSize,
        CancellationToken cancellationToken)
    {
        int changeLogIdMax = firstChangeLogId;
        int changeLogProcessedCount = 0;

        List<Change[]> chs = new List<Change[]>();

        // When not open-ended, a remainder smaller than bulkSize stays queued for a later call.
        // When open-ended, the queue is drained and that remainder goes one change per chunk. With
        // bulkSize 100 and 250 queued that gives 100, 100, then fifty single chunks.
        while (cq.Count >= (openEnded ? 1 : bulkSize))
        {
            var x = cq.Count >= bulkSize ? bulkSize : 1;
            chs.Add(cq.DequeueRange(x).ToArray());
        }

        // Conversion runs in parallel, so ordering by index restores queue order before chunk ids
        // are assigned.
        var bufferStorageValues = chs
            .Select((values, index) => new { index, values })
            .AsParallel()
            .Select(x => new
            {
                x.index,
                x.values,
                value = ChangeLogsBackupConverter.ToChangeLogBackup(x.values)
            })
            .OrderBy(x => x.index)
            .ToArray();

        foreach (var bufferStorageValue in bufferStorageValues)
        {
            // Chunk ids start at firstChangeLogId + 1. With no chunks, firstChangeLogId is
            // returned unchanged.
            await targetCoreDatabase.CreateContentRowAsync(transaction, folderName, ++changeLogIdMax,
                bufferStorageValue.value, cancellationToken).ConfigureAwait(false);

            // Every chunk holds at least one change, so Last() has an element here.
            await targetCoreDatabase.CreateChangeRowAsync(transaction, folderName,
                bufferStorageValue.values.Last().Id, changeLogIdMax, cancellationToken).ConfigureAwait(false);

            changeLogProcessedCount +=
                bufferStorageValue.values.Count(x => x is Change.EventChange ||
                                                     x is Change.TimelineEventChange ||
                                                     x is Change.TimelineEventArchived);
        }

        return Tuple.Create(changeLogIdMax, changeLogProcessedCount);
    }
}
