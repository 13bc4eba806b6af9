using System;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.AgentApi;

/// <summary>
/// One row in a <see cref="QueryInstancesResult"/> — an instance projected
/// with its parent type's metadata baked in (so the agent can group / filter
/// / group-sum without a follow-up GET per row).
/// </summary>
public sealed record SegmentInstanceQueryItem(
    Guid SegmentId,
    long PlateElementId,
    Guid TypeId,
    string Mark,
    string? Description,
    double LengthFeet,
    string RalCode,
    SegmentColor Color,
    bool IsWidthMirrored,
    double OverlapFeet,
    double SideOffsetFeet,
    bool IncludedInSchedule,
    string ScheduleGroup,
    Point3D StartPoint);
