namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    /// <summary>
    /// Saved entry filter of a timesheet: whether it is on, whether entries are shown, and the
    /// minimum duration as a unit code and a value.
    /// </summary>
    public class SourceTimeSheetFilter
    {
        public bool Enabled { get; set; }
        public bool ShowEntries { get; set; }
        public int MinimumDurationUnit { get; set; }
        public int MinimumDurationValue { get; set; }
    }

    /// <summary>
    /// Tags and projects left out of a timesheet, with the filter type code as stored.
    /// </summary>
    public class SourceExcludedTagsFilter
    {
        public int FilterType { get; set; }
        public string Projects { get; set; }
        public string[] TagIds { get; set; }
    }

    /// <summary>
    /// Tags placed by hand in a timesheet: "timelineId,key,…" or a timeline id alone.
    /// </summary>
    public class SourceTimeSheetTagging
    {
        public string[] ManuallyPlacedTags { get; set; }
    }
}
