using System;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.AgentApi;

/// <summary>
/// One row in a <see cref="ListCatalogResult"/>. Self-sufficient — every
/// property an agent could sensibly drive a UI / translation flow / bulk
/// operation needs to show up here so the agent doesn't need a follow-up
/// GET per row.
/// </summary>
public sealed record SegmentTypeCatalogItem(
    Guid TypeId,
    string Mark,
    string? Description,
    LengthInheritanceMode LengthInheritanceMode,
    double LengthFeet,
    double WidthFeet,
    double ThicknessFeet,
    string? UnfoldedWidth,
    string ScheduleGroup,
    string RalCode,
    SegmentColor Color,
    bool HasImage,
    int InstanceCount);
