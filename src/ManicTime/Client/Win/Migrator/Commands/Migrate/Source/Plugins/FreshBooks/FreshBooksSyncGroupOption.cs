/*
 * Three grouping options, implicitly numbered; DayTagNote is 0, so it is the default.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
public enum FreshBooksSyncGroupOption
{
DayTagNote,
DayTagCombinedNotes,
DayTagWithoutNotes,
}
}
