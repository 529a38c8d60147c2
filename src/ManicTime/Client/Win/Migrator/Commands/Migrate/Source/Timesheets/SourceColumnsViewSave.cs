/*
 * Holds the saved column options of a timesheet view: whether comments are included, whether
 * columns with a zero result are hidden, and the column types as integer codes.
 */
using System;
using Oblatix.ManicTime.Shared.TimeSheet;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceColumnsViewSave
    {
        private bool includeComments;
        private bool hideZeroResultColumns;
        private Int32[] columnTypes;
        public Boolean IncludeComments { get => includeComments; set => includeComments = value; }
        public Boolean HideZeroResultColumns { get => hideZeroResultColumns; set => hideZeroResultColumns = value; }
        public Int32[] ColumnTypes { get => columnTypes; set => columnTypes = value; }
    }
}
