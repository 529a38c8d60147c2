/*
 * Plain data holders for a last active controller's name and for a keyed duration.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceLastActiveTagController
    {
        public string ControllerName { get; set; }
    }

    public class SourceLastDurationKeyValuePair
    {
        public string Key { get; set; }
        public System.TimeSpan Value { get; set; }
    }
}
