using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Core.Abstractions;

namespace Lormetra.Segments.Core.AgentApi;

/// <summary>Schedules to create, in discovery order, and the groups left out with their reason.</summary>
public sealed record ScheduleCreatePlan(
    SchedulePlanOutcome Outcome,
    IReadOnlyList<ScheduleCreateTarget> Groups,
    IReadOnlyList<ScheduleSkipItem> Skipped);

/// <summary>
/// PURE planner behind schedule creation: picks the discovered schedule groups that get a new
/// schedule view and reports the rest as skipped.
/// </summary>
public static class ScheduleCreatePlanner
{
    /// <summary>
    /// A null request plans every discovered group; otherwise only the requested names (ordinal,
    /// duplicates once). Groups whose view exists or that include no plates are skipped; requested
    /// names that match no group are skipped as unknown, after the discovered groups.
    /// </summary>
    public static ScheduleCreatePlan ResolveGroups(
        IReadOnlyList<SegmentScheduleGroupInfo> groups,
        IReadOnlyList<string>? requestedGroups)
    {
        if (groups is null) throw new ArgumentNullException(nameof(groups));

        var requested = requestedGroups?.Distinct(StringComparer.Ordinal).ToList();
        var targets = new List<ScheduleCreateTarget>();
        var skipped = new List<ScheduleSkipItem>();
        foreach (var group in groups)
        {
            if (requested != null && !requested.Contains(group.GroupName, StringComparer.Ordinal))
                continue;
            if (group.ViewExists)
                skipped.Add(new ScheduleSkipItem(group.GroupName, ScheduleSkipReason.AlreadyExists, group.ViewScheduleName));
            else if (group.IncludedPlateCount <= 0)
                skipped.Add(new ScheduleSkipItem(group.GroupName, ScheduleSkipReason.NoIncludedPlates, group.ViewScheduleName));
            else
                targets.Add(new ScheduleCreateTarget(group.GroupName, group.ViewScheduleName, group.IncludedPlateCount));
        }

        foreach (var name in requested ?? [])
        {
            if (!groups.Any(g => string.Equals(g.GroupName, name, StringComparison.Ordinal)))
                skipped.Add(new ScheduleSkipItem(name, ScheduleSkipReason.UnknownGroup, null));
        }

        return new ScheduleCreatePlan(
            targets.Count > 0 ? SchedulePlanOutcome.Ready : SchedulePlanOutcome.NothingToCreate,
            targets,
            skipped);
    }
}
