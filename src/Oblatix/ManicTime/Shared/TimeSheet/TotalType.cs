namespace Oblatix.ManicTime.Shared.TimeSheet
{
    /// <summary>
    /// How a timesheet totals its entries. Stored as a number; the code names no member.
    /// </summary>
    public enum TotalType
    {
    }
}
