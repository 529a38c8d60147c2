/*
 * Wraps the list of key and duration pairs recorded as the last timer durations.
 */
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceLastTimerDurations
    {
        public List<SourceLastDurationKeyValuePair> LastTimerDurationList { get; set; }
    }
}
