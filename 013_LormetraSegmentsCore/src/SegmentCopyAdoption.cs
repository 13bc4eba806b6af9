using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

/// <summary>
/// Copy/paste &amp; array/mirror: when a copied <see cref="Segment"/> element is re-linked to the same
/// catalog type that another live mate already uses, Revit can keep the plate's
/// segment-instance id. Creating a full new aggregate with a fresh id fixes the mapping.
/// </summary>
public static class SegmentCopyAdoption
{
    /// <summary>Corner match tolerance (1 mm in feet).</summary>
    private const double CornerMatchToleranceFeet = SegmentPlacementTranslationSync.DefaultToleranceFeet;

    /// <summary>
    /// Adoption happens only when both hold: the source still exists and another live plate already
    /// maps to the same id.
    /// </summary>
    public static bool ShouldAdoptAsNewInstance(
        bool sourceSegmentExists,
        bool anotherLivePlateAlreadyMappedToSameId) =>
        sourceSegmentExists && anotherLivePlateAlreadyMappedToSameId;

    /// <summary>New aggregate with a new <see cref="Segment.Id"/>; the shared type (and length) stays in the catalog.</summary>
    public static Segment CreateAdoptedCopy(Segment source, Point3D startPoint)
    {
        if (source is null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        // Only the id and creation time are new; type, geometry, finish, color, offset and image
        // are carried over from the source.
        return new Segment(
            Guid.NewGuid(),
            source.DefinitionId,
            startPoint,
            source.Direction,
            source.Normal,
            source.Length,
            source.IsWidthMirrored,
            source.Overlap,
            DateTime.UtcNow,
            source.RalCode,
            source.ConstructionColor,
            source.SideOffset,
            source.ImagePath);
    }

    /// <summary>
    /// Start point for a copied segment. When the element's real base plate corners are passed, the source
    /// footprint is matched against them: a pure translation moves the source <see cref="Segment.StartPoint"/>
    /// by its delta; otherwise, with exactly 4 corners, the anchor is resolved from the corners.
    /// Falls back to the source's <see cref="Segment.StartPoint"/>.
    /// </summary>
    /// <param name="source">The segment the user copied or included in the mirror / array.</param>
    /// <param name="definition">Its catalog type (for length; respects inherit vs own).</param>
    /// <param name="actualBaseCorners">
    /// Optional 4 base corners of the body; <c>null</c> or empty:
    /// the source's <see cref="Segment.StartPoint"/> is returned.
    /// </param>
    public static Point3D ResolveStartPoint(
        Segment source,
        SegmentDefinition definition,
        IReadOnlyList<Point3D>? actualBaseCorners)
    {
        if (source is null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        if (definition is null)
        {
            throw new ArgumentNullException(nameof(definition));
        }

        // With no corners there is nothing to match, so the copy sits at the source's own start
        // point.
        if (actualBaseCorners is null || actualBaseCorners.Count == 0)
        {
            return source.StartPoint;
        }

        // The footprint uses the effective length, so an inherited-length type is matched at the
        // catalog length rather than the stored one.
        var effective = SegmentEffectiveLength.ResolveDimensions(source, definition);
        var footprint = SegmentFootprint.BuildCorners(
            source.StartPoint,
            source.Direction,
            source.Normal,
            effective.Length,
            effective.Width,
            source.IsWidthMirrored,
            source.Overlap,
            source.SideOffset);
        // Corners are matched within 1 mm; a pure translation (for example a paste or array move)
        // just shifts the start point by the same delta.
        var match = SegmentPlacementTranslationSync.MatchCorners(
            footprint, actualBaseCorners, CornerMatchToleranceFeet);
        if (match.IsPureTranslation)
        {
            return SegmentPlacementTranslationSync.ApplyDelta(source.StartPoint, match.Delta);
        }

        // Anchor inversion runs only with exactly four corners, since it needs the full rectangle,
        // for example after a mirror or rotation.
        if (actualBaseCorners.Count == 4
            && SegmentPlacementTranslationSync.TryResolveAnchorFromBaseCorners(
                actualBaseCorners,
                source.Direction,
                source.Normal,
                source.IsWidthMirrored,
                source.Overlap,
                source.SideOffset,
                out var inverted,
                CornerMatchToleranceFeet))
        {
            return inverted;
        }

        // When neither method resolves the corners, the source start point is kept unchanged.
        return source.StartPoint;
    }
}
