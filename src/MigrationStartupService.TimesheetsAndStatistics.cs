/*
 * Copies per-user state from the source database into the target stores: the last active-tag
 * settings, the timesheets and the statistics groups. Each method opens its own operation scope,
 * reads through sourceDatabaseReader, converts each source record into its target form and awaits
 * each save before the next, so a failing save stops the ones after it. Statistics read their
 * rows, links, group keys and folder keys up front and then assemble the group documents in
 * memory. Source timeline ids are resolved through the MigrationInfo map.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Oblatix.ManicTime.Shared.StartupServices;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Writes the last active-tag controller, stopwatch tag, timer durations and pomodoro tags, each
    /// only when the source has it.
    /// </summary>
    private async Task MigrateLastActiveTagAsync(CancellationToken cancellationToken)
    {
        using (OperationScope.Begin("MigrateService.MigrateLastActiveTag", null))
        {
            var controller = sourceDatabaseReader.GetLastActiveTagController(cancellationToken);
            if (controller != null)
                await lastActiveTagDatabase.UpdateLastActiveTagControllerAsync(new LastActiveTagController(controller.ControllerName), cancellationToken).ConfigureAwait(false);

            var stopwatchTag = sourceDatabaseReader.GetLastStopwatchTag(cancellationToken);
            if (stopwatchTag != null)
                await lastActiveTagDatabase.UpdateLastStopwatchTagAsync(new LastStopwatchTag(stopwatchTag.LastTags, stopwatchTag.LastNotes), cancellationToken).ConfigureAwait(false);

            var timerDurations = sourceDatabaseReader.GetLastTimerDurations(cancellationToken);
            // The durations are copied as key and value pairs, in the order the source list gives
            // them.
            if (timerDurations != null)
                await lastActiveTagDatabase.UpdateLastTimerDurationsAsync(new LastTimerDurations(timerDurations.LastTimerDurationList
                    .Select(x => new LastDurationKeyValuePair(x.Key, x.Value)).ToList()), cancellationToken).ConfigureAwait(false);

            var pomodoroTag = sourceDatabaseReader.GetLastPomodoroTag(cancellationToken);
            if (pomodoroTag != null)
                await lastActiveTagDatabase.UpdateLastPomodoroTagAsync(new LastPomodoroTag(
                    new TagNoteCombination(pomodoroTag.LastWorkTags, pomodoroTag.LastWorkNotes),
                    new TagNoteCombination(pomodoroTag.LastBreakTags, pomodoroTag.LastBreakNotes)), cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Writes each source timesheet.
    /// </summary>
    private async Task MigrateTimesheetsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (OperationScope.Begin("MigrateService.MigrateTimesheets", null))
        {
            // Timesheets are saved one at a time as the conversion yields them, so an exception
            // partway through leaves the earlier ones already written.
            foreach (var timesheet in TimesheetMigration.ConvertTimesheets(sourceDatabaseReader, migrationInfo, cancellationToken))
                await timesheetDatabase.SaveAsync(timesheet, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Writes each source statistics group as a new group document holding its statistics, in
    /// group form, with the keys of the groups and folders they count and their timeline's schema.
    /// </summary>
    private async Task MigrateStatisticsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (OperationScope.Begin("MigrateService.MigrateStatistics", null))
        {
            // A group without statistics comes back once, with no statistic key.
            var rows = sourceDatabaseReader.GetStatisticsGroupsWithStatistics(cancellationToken).ToArray();
            // Links are fetched only for rows that carry a statistic key, so an empty group adds
            // no ids to this lookup.
            var links = sourceDatabaseReader.GetGroupStatisticsGroup(rows.Where(x => x.Key != null).Select(x => x.GroupStatisticsId).ToArray(),
                cancellationToken).ToArray();
            // Group and folder ids from all the links are looked up in one call each, giving
            // id-to-key maps that CreateStatisticsDto reads for every statistic.
            var groupKeys = sourceDatabaseReader.GetGroups(links.Where(x => x.GroupId.HasValue).Select(x => x.GroupId.Value).ToArray(),
                cancellationToken).ToDictionary(x => x.Id, x => x.Key);
            var folderKeys = sourceDatabaseReader.GetFolders(links.Where(x => x.FolderId.HasValue).Select(x => x.FolderId.Value).ToArray(),
                cancellationToken).ToDictionary(x => x.Id, x => x.Key);

            // Rows are grouped by group name, so two source groups sharing a name become a single
            // group document holding the statistics of both.
            foreach (var group in rows.GroupBy(x => x.StatisticsGroupName))
            {
                // Each statistic scans the whole link array for its own GroupStatisticsId; the
                // null-key row of an empty group is dropped here.
                var statistics = group.Where(x => x.Key != null)
                    .Select(x => CreateStatisticsDto(x, links.Where(l => l.GroupStatisticsId == x.GroupStatisticsId).ToArray(), groupKeys, folderKeys, migrationInfo))
                    .ToArray();
                // A group is saved even when it has no statistics, as a document with an empty
                // statistics array.
                await statisticsDatabase.SaveAsync(new StatisticsGroupDto(group.Key, 0, 0, null, null, statistics), cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// The statistic in group form. The source gives no name, color, statistics type or group key
    /// type; the statistic is visible. Groups and folders that the source lacks are left out.
    /// </summary>
    private static StatisticsDto CreateStatisticsDto(SourceDbGroupStatistics statistics, SourceDbGroupStatisticsGroup[] links,
        Dictionary<int, string> groupKeys, Dictionary<int, string> folderKeys, MigrationInfo migrationInfo)
    {
        // When the source timeline is not in the map, the timeline stays null and the statistic
        // gets a null schema name.
        migrationInfo.SourceTimelineIdToTargetTimelineMap.TryGetValue(statistics.TimelineId, out var timeline);
        // A link whose group or folder id is absent from the lookup maps is skipped instead of
        // throwing on the indexer.
        return StatisticsDto.CreateGroupStatisticsDto(statistics.Key, null, 0, timeline?.SchemaName, null,
            links.Where(x => x.GroupId.HasValue && groupKeys.ContainsKey(x.GroupId.Value)).Select(x => new StatisticsGroupKeyDto(groupKeys[x.GroupId.Value], 0)).ToArray(),
            links.Where(x => x.FolderId.HasValue && folderKeys.ContainsKey(x.FolderId.Value)).Select(x => folderKeys[x.FolderId.Value]).ToArray(),
            statistics.Operator, true);
    }
}
