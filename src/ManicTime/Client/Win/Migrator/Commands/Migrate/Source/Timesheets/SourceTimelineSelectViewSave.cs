/*
 * Holds the timelines chosen in a saved timesheet view, as an array of strings.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceTimelineSelectViewSave
    {
        private string[] selectedTimelines;

        public string[] SelectedTimelines { get => selectedTimelines; set => selectedTimelines = value; }
    }
}
