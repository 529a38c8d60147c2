using System;
using Oblatix.ManicTime.Shared.TimeSheet;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    /// <summary>
    /// Saved timesheet definition gathered from its view settings. Each nested settings object may
    /// be null if it was absent when the timesheet was read, so check before use.
    /// </summary>
    public class SourceTimeSheet
    {
        private SourceDateRangeViewSave dateRangeViewSave;
        private TotalType totalByViewSave;
        private SourceColumnsViewSave columnsViewSave;
        private SourceTimelineSelectViewSave timelineSelectViewSave;
        private SourceRoundViewSave roundViewSave;
        private string filter;
        private Boolean useTimeFormat;
        private string name;
        /// <summary>
        /// NameTranslationKey is kept next to Name as stored; this class does not decide which of
        /// the two is shown.
        /// </summary>
        private string nameTranslationKey;

        public SourceDateRangeViewSave DateRangeViewSave { get => dateRangeViewSave; set => dateRangeViewSave = value; }
        public TotalType TotalByViewSave { get => totalByViewSave; set => totalByViewSave = value; }
        public SourceColumnsViewSave ColumnsViewSave { get => columnsViewSave; set => columnsViewSave = value; }
        public SourceTimelineSelectViewSave TimelineSelectViewSave { get => timelineSelectViewSave; set => timelineSelectViewSave = value; }
        public SourceRoundViewSave RoundViewSave { get => roundViewSave; set => roundViewSave = value; }
        public string Filter { get => filter; set => filter = value; }
        public Boolean UseTimeFormat { get => useTimeFormat; set => useTimeFormat = value; }
        public string Name { get => name; set => name = value; }
        public string NameTranslationKey { get => nameTranslationKey; set => nameTranslationKey = value; }
    }
}
