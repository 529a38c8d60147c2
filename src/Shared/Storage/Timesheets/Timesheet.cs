namespace Shared.Storage.Timesheets
{
    /// <summary>
    /// A timesheet definition in the target format. DateRangeType is -1 when the source had no
    /// date range; ExcludedTags and ManualEntries are comma-separated lists.
    /// </summary>
    public class Timesheet
    {
        public int DateRangeType { get; set; }

        public string DateRangeStart { get; set; }

        public string DateRangeEnd { get; set; }

        public int ExclusionType { get; set; }

        public int ExcludedTagsFilterType { get; set; }

        public string ExcludedProjects { get; set; }

        public string ExcludedTags { get; set; }

        public string ManualEntries { get; set; }

        public bool Filtering { get; set; }

        public bool FilterShowEntries { get; set; }

        public int FilterMinimumDurationUnit { get; set; }

        public int FilterMinimumDurationValue { get; set; }

        public int NumberOfDays { get; set; }

        public bool ShowUntagged { get; set; }

        public int EntryHeight { get; set; }

        public bool PlaceTagInLength { get; set; }

        public bool Aggregate90PercentEntries { get; set; }
    }
}
