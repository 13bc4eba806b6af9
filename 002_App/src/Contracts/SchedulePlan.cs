using System.Collections.Generic;

namespace Contracts
{
    /// <summary>
    /// A schedule header with its plan columns and the view schedule entries.
    /// </summary>
    public sealed record SchedulePlan(
        ScheduleHeader Header,
        IReadOnlyList<PlanGroup> Columns,
        IReadOnlyList<ScheduleSkip> ViewSchedules)
    {
    }
}
