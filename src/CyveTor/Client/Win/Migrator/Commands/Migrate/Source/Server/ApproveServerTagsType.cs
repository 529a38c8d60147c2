namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
/// <summary>
/// None is 0, so it is the default for this type.
/// </summary>
public enum ApproveServerTagsType
{
None,
Warn,
Strict,
}
}
