/*
 * Converts source timesheets into storage Timesheet records, one for each source item, in order.
 * CreateTimeSheet copies the view, exclusion, filter and display settings, and fills in defaults
 * where nested source objects are null. Manually placed tags go through SerializeManualEntries. It
 * tries each tag first as a three-part comma-separated manual entry and then as a bare timeline
 * id, using the MigrationInfo maps to rewrite it. Tags that match neither form are dropped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using Shared.Storage.Timesheets;


static class TimesheetMigration
{
    public static Timesheet[] ConvertTimesheets(
        SourceDatabaseReader sourceDatabaseReader,
        MigrationInfo migrationInfo,
        CancellationToken cancellationToken)
    {
        return sourceDatabaseReader
            .GetTimeSheets(cancellationToken)
            .Select(sourceTimeSheet => CreateTimeSheet(sourceTimeSheet, migrationInfo))
            .ToArray();
    }

    private static Timesheet CreateTimeSheet(
        SourceTimeSheet sourceTimeSheet,
        MigrationInfo migrationInfo)
    {
        var timeSheet = new Timesheet();

        var sourceTimeSheetView = sourceTimeSheet.DateRangeViewSave;

        int? dateRangeType = (int?) sourceTimeSheetView?.DateRangeType;
        // A missing date-range view gives DateRangeType -1; otherwise it takes the integer value
        // of the source range type.
        timeSheet.DateRangeType = dateRangeType.HasValue ? dateRangeType.Value : -1;

        // With no view, both bounds stay null; otherwise they hold the default ToString text of
        // From and To.
        timeSheet.DateRangeStart = sourceTimeSheetView?.From.ToString();
        timeSheet.DateRangeEnd = sourceTimeSheetView?.To.ToString();

        timeSheet.ExclusionType = sourceTimeSheet.ExclusionType;
        // The excluded tags, the tagging and the filter may each be null, as may their lists; a
        // missing one gives the defaults.
        timeSheet.ExcludedTagsFilterType = sourceTimeSheet.ExcludedTagsFilter?.FilterType ?? 0;
        timeSheet.ExcludedProjects = sourceTimeSheet.ExcludedTagsFilter?.Projects;
        timeSheet.ExcludedTags = string.Join(",", sourceTimeSheet.ExcludedTagsFilter?.TagIds ?? new string[0]);

        // Each surviving entry is text, and some entries contain a comma themselves; all of them
        // are joined with commas into one string.
        timeSheet.ManualEntries = string.Join(",", SerializeManualEntries(sourceTimeSheet.Tagging?.ManuallyPlacedTags ?? new string[0], migrationInfo));

        timeSheet.Filtering = sourceTimeSheet.Filter?.Enabled ?? false;
        timeSheet.FilterShowEntries = sourceTimeSheet.Filter?.ShowEntries ?? false;
        timeSheet.FilterMinimumDurationUnit = sourceTimeSheet.Filter?.MinimumDurationUnit ?? 0;
        timeSheet.FilterMinimumDurationValue = sourceTimeSheet.Filter?.MinimumDurationValue ?? 0;
        timeSheet.NumberOfDays = sourceTimeSheet.NumberOfDays;
        // The source stores the inverse flag.
        timeSheet.ShowUntagged = !sourceTimeSheet.HideUntagged;
        timeSheet.EntryHeight = sourceTimeSheet.EntryHeight;
        timeSheet.PlaceTagInLength = sourceTimeSheet.PlaceTagInLength;
        // This is not taken from the source and is always off.
        timeSheet.Aggregate90PercentEntries = false;

        return timeSheet;
    }

    private static IEnumerable<string> SerializeManualEntries(string[] manuallyPlacedTags, MigrationInfo migrationInfo)
    {
        foreach (string manuallyPlacedTag in manuallyPlacedTags)
        {
            string newAction;
            // The manual-entry form is tried first. If it fails, TryCreateTimelineEntry resets
            // action and tries the whole tag as a timeline id.
            if (TryCreateManualEntry(manuallyPlacedTag, migrationInfo, out newAction) ||
                TryCreateTimelineEntry(manuallyPlacedTag, migrationInfo, out newAction))
            {
                yield return newAction;
            }
        }
    }

    /// <summary>
    /// Example: with TimelineIdMap[5] = "T1", the tag "5,abc,x" yields "T1,abc", and the third part
    /// is ignored. If abc equals the Id of any timeline, false is returned, and the tag is then
    /// dropped because a string with commas does not parse as an int.
    /// </summary>
    static bool TryCreateManualEntry(string tagString, MigrationInfo migrationInfo, out string action)
    {
        action = null;
        if (!tagString.Contains(','))
            return false;

        string[] split = tagString.Split(',');
        // Only exactly three parts qualify, so "5,abc" and "5,a,b,c" both fail.
        if (split.Length != 3)
        {
            action = null;
            return false;
        }

        int timelineId;
        if (!int.TryParse(split[0], out timelineId))
        {
            action = null;
            return false;
        }

        string target;
        if (!migrationInfo.TimelineIdMap.TryGetValue(timelineId, out target))
        {
            action = null;
            return false;
        }

        string key = split[1];
        action = key;
        if (migrationInfo.Timelines.Values.Any(t => t.Id == key))
            return false;

        action = $"{target},{action}";
        return true;
    }

    /// <summary>
    /// Only a tag that parses as an int and is a key of Timelines qualifies. The output then
    /// depends on TypeName: Tag gives the name, Group gives the Id, and any other type gives the
    /// Key.
    /// </summary>
    static bool TryCreateTimelineEntry(string timelineString, MigrationInfo migrationInfo, out string action)
    {
        action = null;

        int timelineId;
        if (!int.TryParse(timelineString, out timelineId))
            return false;

        if (!migrationInfo.Timelines.ContainsKey(timelineId))
            return false;

        var timeline = migrationInfo.Timelines[timelineId];
        if (timeline.TypeName == "Tag")
        {
            action = string.Format("{0}", timeline.Name);
            return true;
        }

        if (timeline.TypeName == "Group")
        {
            action = string.Format("{0}", timeline.Id);
            return true;
        }

        action = string.Format("{0}", timeline.Key);
        return true;
    }
}
