/*
 * Holds the two tag-and-note combinations remembered for a pomodoro, one for the work period and
 * one for the break.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastPomodoroTag
    {
        public TagNoteCombination WorkTag { get; set; }

        public TagNoteCombination BreakTag { get; set; }

        public LastPomodoroTag(TagNoteCombination workTag, TagNoteCombination breakTag)
        {
            WorkTag = workTag;
            BreakTag = breakTag;
        }
    }
}
