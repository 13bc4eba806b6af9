namespace Lormetra.Segments.Core.AgentApi;

/// <summary>
/// A group that was skipped when creating schedules, with the reason and, when
/// known, the schedule's view name.
/// </summary>
public sealed record ScheduleSkipItem(string GroupName, ScheduleSkipReason Reason, string? ViewScheduleName);
