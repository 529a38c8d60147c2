/*
 * Three auto-tag kinds with implicit values; Regular is 0, the default.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
public enum AutoTagType
{
Regular,
Absorb,
Append,
}
}
