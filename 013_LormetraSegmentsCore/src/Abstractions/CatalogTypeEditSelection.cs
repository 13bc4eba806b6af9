/*
 * Carries a segment definition, an optional length in feet and an optional list of target segment
 * identifiers in a mutable record; the constructor stores them unchecked.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Abstractions;

public sealed record CatalogTypeEditSelection
{
    public CatalogTypeEditSelection(SegmentDefinition Definition, double? LengthFeet, IReadOnlyList<Guid>? TargetSegmentIds)
    {
        this.Definition = Definition;
        this.LengthFeet = LengthFeet;
        this.TargetSegmentIds = TargetSegmentIds;
    }
    public SegmentDefinition Definition { get; set; } = default!;
    public double? LengthFeet { get; set; }
    /// <summary>
    /// The initializer runs before the constructor body, so the passed value, possibly null,
    /// replaces it.
    /// </summary>
    public IReadOnlyList<Guid>? TargetSegmentIds { get; set; } = default!;
}
