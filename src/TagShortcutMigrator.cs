/*
 * Converts tag shortcuts read from the source database into target TagShortcut objects. The source
 * tag groups become Tags, and notes and key are copied unchanged.
 */
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts;


class TagShortcutMigrator
{
    /// <summary>
    /// Each source shortcut gives exactly one target shortcut, in source order, and an empty source
    /// gives an empty array.
    /// </summary>
    public static TagShortcut[] ConvertTagShortcuts(
        SourceDatabaseReader sourceDatabaseReader,
        CancellationToken cancellationToken)
    {
        // The source is read in full and materialised, so cancellation only takes effect inside
        // GetTagShortcuts.
        return sourceDatabaseReader
            .GetTagShortcuts(cancellationToken)
            .Select(shortcut => new TagShortcut
            {
                Tags = shortcut.TagGroups,
                Notes = shortcut.Notes,
                Key = shortcut.Key
            })
            .ToArray();
    }
}
