namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags
{
    /// <summary>
    /// One pinned tag of the settings document; the code reads none of its values.
    /// </summary>
    public class SourcePinnedTag
    {
    }
}
