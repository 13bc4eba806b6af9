using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.AgentApi;

/// <summary>One type row of a schedule group: unit length, paint and included instance count.</summary>
public sealed record ScheduleTotalsRow(
    Guid TypeId,
    string Mark,
    double LengthFeet,
    string RalCode,
    SegmentColor Color,
    int InstanceCount,
    double TotalLengthFeet);

/// <summary>Rollup of one schedule group: included instances, their length and the type rows.</summary>
public sealed record ScheduleTotalsGroup(
    string GroupName,
    int IncludedInstanceCount,
    double TotalLengthFeet,
    IReadOnlyList<ScheduleTotalsRow> Rows);
