namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
/// <summary>
/// None is 0, so it is the default for this type. Global and GlobalAndLocal are the names the
/// server settings give Warn and Strict.
/// </summary>
public enum ApproveServerTagsType
{
None,
Warn,
Strict,
Global = Warn,
GlobalAndLocal = Strict,
}
}
