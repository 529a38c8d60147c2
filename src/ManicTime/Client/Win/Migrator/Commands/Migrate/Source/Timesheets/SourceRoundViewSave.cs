/*
 * Holds the saved rounding options of a timesheet view: whether rounding is on, its precision, the
 * RoundingOption from the shared timesheet types, and whether rounding may bring a value to zero.
 */
using System;
using Oblatix.ManicTime.Shared.TimeSheet;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceRoundViewSave
    {
        private bool enableRounding;
        private int roundingPrecision;
        private RoundingOption roundingOption;
        private Boolean neverRoundToZero;

        public Boolean EnableRounding { get => enableRounding; set => enableRounding = value; }
        public Int32 RoundingPrecision { get => roundingPrecision; set => roundingPrecision = value; }
        public RoundingOption RoundingOption { get => roundingOption; set => roundingOption = value; }
        public Boolean NeverRoundToZero { get => neverRoundToZero; set => neverRoundToZero = value; }
    }
}
