namespace Contracts
{
    /// <summary>
    /// A named schedule column entry together with the view schedule it belongs to.
    /// </summary>
    public sealed record ScheduleSkip(string Name, ScheduleColumn Column, string ViewScheduleName)
    {
    }
}
