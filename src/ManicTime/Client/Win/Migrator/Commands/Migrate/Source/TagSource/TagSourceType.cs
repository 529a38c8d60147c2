namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// Kind of a tag source, stored as a number; the code names no member.
    /// </summary>
    public enum TagSourceType
    {
    }
}
