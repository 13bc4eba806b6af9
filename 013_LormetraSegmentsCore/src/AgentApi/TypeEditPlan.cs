/*
 * Immutable positional record describing a planned type edit: its outcome, optional target
 * definition and edit request, field deltas, and instance counts; Message defaults to null when
 * omitted.
 */
using System.Collections.Generic;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core.AgentApi;

public sealed record TypeEditPlan(
    TypeEditOutcome Outcome,
    SegmentDefinition? TargetDefinition,
    SegmentDefinitionEditRequest? Request,
    IReadOnlyList<TypeFieldDelta> Deltas,
    bool AffectsAllInstances,
    int TotalInstanceCount,
    int OverwrittenInstanceValueCount,
    string? Message = null);
