namespace Oblatix.ManicTime.Shared.TimeSheet
{
    /// <summary>
    /// How a timesheet rounds durations. Stored as a number; the code names no member.
    /// </summary>
    public enum RoundingOption
    {
    }
}
