/*
 * Kinds of source server, of which only Main is named.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public enum SourceServerType
    {
        Main,
    }
}
