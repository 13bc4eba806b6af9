/*
 * Groups placed segments by catalog definition for statistics. Definitions in shared
 * length-inheritance mode collapse to one key per definition id. Other definitions also carry the
 * segment's resolved effective length, RAL code and construction color, and these fields feed the
 * custom hash.
 */
using System;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

/// <summary>
/// Coarse bucket for Statistics rows: definition plus effective length/RAL/color resolved from the <see cref="Segment"/>
/// and its definition. Type-driven segments omit length/RAL/color (all instances share one group per catalog id).
/// </summary>
public readonly partial record struct CatalogInstanceGroupKey(
    Guid DefinitionId,
    double? LengthFeet,
    string? RalCode,
    SegmentColor? ConstructionColor) : IEquatable<CatalogInstanceGroupKey>
{
    /// <summary>
    /// Lengths are divided by this step and rounded before hashing, so the hash works on a 1e-9
    /// foot grid.
    /// </summary>
    private const double LengthToleranceFeet = 1e-9;

    /// <summary>
    /// Shared mode leaves length, RAL and color null, so every segment of that definition gets an
    /// identical key whatever its own values are.
    /// </summary>
    public static CatalogInstanceGroupKey Create(SegmentDefinition definition, Segment segment)
        => definition.LengthInheritanceMode == LengthInheritanceMode.Shared
            ? new CatalogInstanceGroupKey(definition.Id, null, null, null)
            : new CatalogInstanceGroupKey(
                definition.Id,
                SegmentEffectiveLength.Resolve(segment, definition),
                SegmentEffectiveRal.Resolve(segment, definition),
                SegmentEffectiveConstructionColor.Resolve(segment, definition));

    public override int GetHashCode()
    {
        var h = DefinitionId.GetHashCode();
        // Null parts are skipped, and each present part is mixed in with multiply-by-397 then XOR.
        // For example, 10.0 feet contributes Math.Round(10.0 / 1e-9) = 1e10, hashed as a double.
        if (LengthFeet is { } len)
            h = (h * 397) ^ Math.Round(len / LengthToleranceFeet).GetHashCode();
        // The ordinal hash is case-sensitive, so codes that differ only in letter case hash apart.
        if (RalCode is { } code)
            h = (h * 397) ^ StringComparer.Ordinal.GetHashCode(code);
        if (ConstructionColor is { } color)
        {
            h = (h * 397) ^ color.R.GetHashCode();
            h = (h * 397) ^ color.G.GetHashCode();
            h = (h * 397) ^ color.B.GetHashCode();
        }

        return h;
    }
}
