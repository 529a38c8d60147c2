/*
 * Gathers the saved settings of one timesheet into a single object. Nested view parts cover the
 * date range, columns, timeline choice, rounding, filter, excluded tags and tagging. Flat values
 * cover the total, naming and display. Every property has a public setter and none is checked, so
 * any part may be missing.
 */
using System;
using Oblatix.ManicTime.Shared.TimeSheet;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceTimeSheet
    {
        /// <summary>
        /// The nested parts are references left null until assigned, so code reading them must
        /// allow for null.
        /// </summary>
        private SourceDateRangeViewSave dateRangeViewSave;
        /// <summary>
        /// The total uses the shared TotalType directly rather than a Source type, and holds that
        /// enum's zero value until set.
        /// </summary>
        private TotalType totalByViewSave;
        private SourceColumnsViewSave columnsViewSave;
        private SourceTimelineSelectViewSave timelineSelectViewSave;
        private SourceRoundViewSave roundViewSave;
        private SourceTimeSheetFilter filter;
        private Boolean useTimeFormat;
        private string name;
        private string nameTranslationKey;
        /// <summary>
        /// ExclusionType is kept as a raw integer, not an enum.
        /// </summary>
        private int exclusionType;
        private SourceExcludedTagsFilter excludedTagsFilter;
        private SourceTimeSheetTagging tagging;
        /// <summary>
        /// NumberOfDays and EntryHeight are plain integers that stay 0 until set.
        /// </summary>
        private int numberOfDays;
        private bool hideUntagged;
        private int entryHeight;
        private bool placeTagInLength;

        public SourceDateRangeViewSave DateRangeViewSave { get => dateRangeViewSave; set => dateRangeViewSave = value; }
        public TotalType TotalByViewSave { get => totalByViewSave; set => totalByViewSave = value; }
        public SourceColumnsViewSave ColumnsViewSave { get => columnsViewSave; set => columnsViewSave = value; }
        public SourceTimelineSelectViewSave TimelineSelectViewSave { get => timelineSelectViewSave; set => timelineSelectViewSave = value; }
        public SourceRoundViewSave RoundViewSave { get => roundViewSave; set => roundViewSave = value; }
        public SourceTimeSheetFilter Filter { get => filter; set => filter = value; }
        public Boolean UseTimeFormat { get => useTimeFormat; set => useTimeFormat = value; }
        public string Name { get => name; set => name = value; }
        public string NameTranslationKey { get => nameTranslationKey; set => nameTranslationKey = value; }
        public int ExclusionType { get => exclusionType; set => exclusionType = value; }
        public SourceExcludedTagsFilter ExcludedTagsFilter { get => excludedTagsFilter; set => excludedTagsFilter = value; }
        public SourceTimeSheetTagging Tagging { get => tagging; set => tagging = value; }
        public int NumberOfDays { get => numberOfDays; set => numberOfDays = value; }
        public bool HideUntagged { get => hideUntagged; set => hideUntagged = value; }
        public int EntryHeight { get => entryHeight; set => entryHeight = value; }
        public bool PlaceTagInLength { get => placeTagInLength; set => placeTagInLength = value; }
    }
}
