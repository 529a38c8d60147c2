/*
 * Holds the server id read from a tag source's JSON settings.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public class SourceServerTagSourceSettings
    {
        private int serverId;

        public int ServerId { get => serverId; set => serverId = value; }
    }
}
