/*
 * Enum with implicit values; All is 0, so it is the default.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
public enum ApplyTo
{
All,
Selected,
NotSelected,
}
}
