using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Abstractions;

/// <summary>
/// Catalog line target holding baseline length and paint values together with the
/// ids of the segments that reference the catalog row.
/// </summary>
/// <param name="BaselineLengthFeet">Baseline catalog length (feet).</param>
/// <param name="BaselineRalCode">Baseline RAL code.</param>
/// <param name="BaselineConstructionColor">Baseline RGB colour.</param>
/// <param name="SegmentIds">Segment ids currently referencing the catalog row.</param>
/// <param name="SourcePlateId">Source plate id, or <c>null</c> for non-plate rows.</param>
/// <param name="BaselineImagePath">Optional baseline image path.</param>
public sealed record CatalogLengthEditTarget(
    double BaselineLengthFeet,
    string BaselineRalCode,
    SegmentColor BaselineConstructionColor,
    IReadOnlyList<Guid> SegmentIds,
    PlateId? SourcePlateId,
    string? BaselineImagePath = null);

/// <summary>
/// Catalog plate target holding effective dimensions, baseline overlap / side-offset
/// values and the ids of the segments that reference the catalog row.
/// </summary>
/// <param name="DefinitionId">Plate definition identifier.</param>
/// <param name="Mark">Plate mark.</param>
/// <param name="EffectiveLengthFeet">Effective catalog length (feet).</param>
/// <param name="EffectiveWidthFeet">Effective catalog width (feet).</param>
/// <param name="BaselineOverlapFeet">Baseline overlap (feet), if any.</param>
/// <param name="BaselineSideOffsetFeet">Baseline side offset (feet), if any.</param>
/// <param name="SegmentIds">Segment ids currently referencing the catalog row.</param>
/// <param name="SourcePlateId">Source plate id, or <c>null</c> for non-plate rows.</param>
public sealed record CatalogPlateEditTarget(
    Guid DefinitionId,
    string Mark,
    double EffectiveLengthFeet,
    double EffectiveWidthFeet,
    double? BaselineOverlapFeet,
    double? BaselineSideOffsetFeet,
    IReadOnlyList<Guid> SegmentIds,
    PlateId? SourcePlateId);
