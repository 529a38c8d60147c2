/*
 * Stores the stopwatch's last tags and notes by passing both directly to TagNoteCombination's
 * constructor.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastStopwatchTag : TagNoteCombination
    {
        public LastStopwatchTag(string[] tags, string notes) : base(tags, notes)
        {
        }
    }
}
