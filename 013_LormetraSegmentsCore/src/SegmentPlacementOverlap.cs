using System;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

/// <summary>Suffix overlap from real face snaps and stored start anchor derivation.</summary>
public static class SegmentPlacementOverlap
{
    /// <summary>
    /// Overlaps under 1e-9 ft are treated as no overlap.
    /// </summary>
    private const double ZeroToleranceFeet = 1e-9;

    /// <summary>
    /// Applies the overlap, treating near-zero values as exactly 0 (the normal sequential join).
    /// </summary>
    public static SegmentCreationRequest Apply(
        SegmentCreationRequest request,
        double overlapFeet)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // Snapping to exact 0 keeps floating-point noise from being stored as a tiny nonzero
        // overlap. Negative values pass through unchanged.
        if (Math.Abs(overlapFeet) < ZeroToleranceFeet)
        {
            return request.WithOverlap(0d);
        }

        return request.WithOverlap(overlapFeet);
    }

    /// <summary>
    /// Translates a stored start point forward along the segment direction by
    /// <paramref name="overlapFeet"/>; a near-zero overlap leaves the point unchanged.
    /// </summary>
    public static Point3D NormalizeAnchorFromLegacyStorage(
        Point3D storedStart,
        Vector3D direction,
        double overlapFeet)
    {
        if (Math.Abs(overlapFeet) < ZeroToleranceFeet)
        {
            return storedStart;
        }

        // The direction is normalized, so the shift equals the overlap whatever the vector's
        // length. Example: direction (2,0,0) with overlap 0.5 moves the start 0.5 ft along X.
        return storedStart.Translate(direction.Normalize().Scale(overlapFeet));
    }
}
