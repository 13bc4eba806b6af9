using System;
using System.Collections.Generic;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core.AgentApi;

/// <summary>
/// Outcome of planning a batch instance edit. Pure planning — nothing here writes.
/// </summary>
public sealed record InstanceEditPlan(
    InstanceEditOutcome Outcome,
    IReadOnlyList<Guid> MissingSegmentIds,
    IReadOnlyList<SegmentDefinition> TypesRequiringUnique,
    IReadOnlyList<SegmentDefinitionEditRequest> TypesToSwitchToUnique,
    IReadOnlyList<InstanceEditChange> SegmentChanges,
    IReadOnlyList<Guid> UnchangedSegmentIds,
    string? Message);
