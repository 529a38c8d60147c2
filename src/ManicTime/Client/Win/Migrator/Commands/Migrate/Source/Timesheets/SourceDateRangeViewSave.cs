/*
 * Holds a saved timesheet date range: its type and two integers, From and To, both 0 until set.
 */
using System;
using Oblatix.ManicTime.Shared.TimeSheet;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceDateRangeViewSave
    {
        private SourceDateRangeType dateRangeType;
        private int from;
        private int to;
        public SourceDateRangeType DateRangeType { get => dateRangeType; set => dateRangeType = value; }
        public Int32 From { get => from; set => from = value; }
        public Int32 To { get => to; set => to = value; }
    }
}
