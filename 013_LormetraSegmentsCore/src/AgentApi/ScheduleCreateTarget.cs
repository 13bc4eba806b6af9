namespace Lormetra.Segments.Core.AgentApi;

/// <summary>
/// One schedule to create for a group: the group, the schedule's view name and how
/// many plates it includes.
/// </summary>
public sealed record ScheduleCreateTarget(string GroupName, string ViewScheduleName, int IncludedPlateCount);
