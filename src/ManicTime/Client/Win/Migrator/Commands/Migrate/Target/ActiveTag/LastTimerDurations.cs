/*
 * Wraps a list of last timer durations as a settable property, and the constructor stores the
 * given list itself rather than a copy.
 */
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
  #region Nested Type: LastTimerDurations

  public class LastTimerDurations
  {
    public List<LastDurationKeyValuePair> DurationList { get; set; }

    #region Constructors and Destructors

    public LastTimerDurations(List<LastDurationKeyValuePair> durationList)
    {
      DurationList = durationList;
    }

    #endregion
  }

  #endregion
}
