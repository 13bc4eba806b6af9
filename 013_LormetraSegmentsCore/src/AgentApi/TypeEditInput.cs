/*
 * Immutable positional record carrying the values requested for a type edit, with Boolean flags
 * paired with Description and UnfoldedWidth.
 */
using System;

namespace Lormetra.Segments.Core.AgentApi;

public sealed record TypeEditInput(
    Guid? TypeId,
    string? Mark,
    string? NewMark,
    string? Description,
    bool HasDescription,
    double? LengthFeet,
    double? WidthFeet,
    double? ThicknessFeet,
    string? UnfoldedWidth,
    bool HasUnfoldedWidth,
    string? ScheduleGroup,
    string? RalCode,
    bool ApplyToAllInstances);
