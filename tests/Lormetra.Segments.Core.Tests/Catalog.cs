/*
 * Builds the fixtures the core tests share: Type makes a definition with a fresh id and the given
 * mark, length, mode, group and RAL. Piece places an instance of such a type on the x axis.
 */
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Tests;

/// <summary>Small catalog/segment builders shared by the tests (lengths in feet).</summary>
internal static class Catalog
{
    public static SegmentDefinition Type(string mark, double length = 4, LengthInheritanceMode mode = LengthInheritanceMode.Shared,
        string group = "G1", string ral = "7024") =>
        new(Guid.NewGuid(), mark, mark + " plate", SegmentType.Generic, new Dimensions(length, 0.5, 0.03),
            new SegmentColor(1, 2, 3), scheduleGroup: group, ralCode: ral, lengthInheritanceMode: mode);

    /// <summary>
    /// Length and RAL fall back to the type's own values, so a piece matches its type unless a test
    /// overrides them.
    /// </summary>
    public static Segment Piece(SegmentDefinition type, double? length = null, double x = 0, DateTime? created = null, string? ral = null) =>
        new(Guid.NewGuid(), type.Id, new Point3D(x, 0, 0), new Vector3D(1, 0, 0), new Vector3D(0, 0, 1),
            length ?? type.Dimensions.Length, createdAtUtc: created, ralCode: ral ?? type.RalCode, constructionColor: type.ConstructionColor);
}
