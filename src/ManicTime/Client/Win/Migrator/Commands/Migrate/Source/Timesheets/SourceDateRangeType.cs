/*
 * Date range choices numbered upward from Today at 0; MaxRange, the last, is 14.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
public enum SourceDateRangeType
{
Today = 0,
Week,
Month,
Year,
WeekToDate,
MonthToDate,
YearToDate,
PreviousWeek,
PreviousMonth,
PreviousYear,
Last7Days,
Last30Days,
LastYear,
Custom,
MaxRange,
}
}
