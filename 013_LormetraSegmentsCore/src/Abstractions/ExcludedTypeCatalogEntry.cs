/*
 * Records a positive excluded-instance count for a segment definition, with one plate identifier
 * and one segment identifier per instance, plus optional length, RAL code and construction colour.
 * The constructor validates before storing, so every built entry's count matches both list sizes.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Abstractions;

public sealed class ExcludedTypeCatalogEntry
{
    public ExcludedTypeCatalogEntry(SegmentDefinition definition, int excludedInstanceCount,
        IReadOnlyList<PlateId> excludedPlateIds, IReadOnlyList<Guid> excludedSegmentIds,
        double? lengthFeet = null, string? ralCode = null, SegmentColor? constructionColor = null)
    {
        Definition = definition ?? throw new ArgumentNullException(nameof(definition));
        // Zero or negative counts throw, so an entry never has an empty exclusion.
        if (excludedInstanceCount <= 0) throw new ArgumentOutOfRangeException(nameof(excludedInstanceCount));
        ExcludedPlateIds = excludedPlateIds ?? throw new ArgumentNullException(nameof(excludedPlateIds));
        ExcludedSegmentIds = excludedSegmentIds ?? throw new ArgumentNullException(nameof(excludedSegmentIds));
        // For a count of 3, both the plate and segment lists must hold exactly 3 items; a list of
        // 2 throws ArgumentException.
        if (excludedPlateIds.Count != excludedInstanceCount) throw new ArgumentException("Each excluded instance has a plate correlation key.", nameof(excludedPlateIds));
        if (excludedSegmentIds.Count != excludedInstanceCount) throw new ArgumentException("Each excluded instance has a segment correlation key.", nameof(excludedSegmentIds));
        ExcludedInstanceCount = excludedInstanceCount;
        // The optional values are stored unchecked and stay null when omitted.
        LengthFeet = lengthFeet;
        RalCode = ralCode;
        ConstructionColor = constructionColor;
    }
    public SegmentDefinition Definition { get; }
    public int ExcludedInstanceCount { get; }
    public System.Collections.Generic.IReadOnlyList<PlateId> ExcludedPlateIds { get; }
    public System.Collections.Generic.IReadOnlyList<Guid> ExcludedSegmentIds { get; }
    public double? LengthFeet { get; }
    public string? RalCode { get; }
    public SegmentColor? ConstructionColor { get; }
}
