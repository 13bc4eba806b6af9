/*
 * Decides whether two snap results would draw the same preview. It checks, in order, the snap flag
 * and matched kind, then start point, mirror flag, overlap and side offset within a small
 * tolerance, and finally normal and direction by angle. It returns false at the first check that
 * fails.
 */
using System;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

/// <summary>
/// Detects when two snap pipeline outputs would render the same preview geometry
/// (used to skip redundant UI preview updates).
/// </summary>
public static class SegmentPlacementPreviewComparer
{
    /// <summary>
    /// Used both as a distance between start points and as the allowed difference in overlap and
    /// side offset.
    /// </summary>
    private const double PointTolerance = 1e-6;
    /// <summary>
    /// For unit vectors a dot product of at least 0.999 means an angle of about 2.56 degrees or
    /// less, and opposite vectors give -1 and fail.
    /// </summary>
    private const double DirectionDotTolerance = 0.999;

    public static bool IsSameRenderedPlacement(
        SnapPlacementResult a,
        SnapPlacementResult b)
    {
        if (a.DidSnap != b.DidSnap || a.MatchedKind != b.MatchedKind)
        {
            return false;
        }

        if (a.Request.StartPoint.DistanceTo(b.Request.StartPoint) > PointTolerance)
        {
            return false;
        }

        if (a.Request.IsWidthMirrored != b.Request.IsWidthMirrored)
        {
            return false;
        }

        if (Math.Abs(a.Request.Overlap - b.Request.Overlap) > PointTolerance)
        {
            return false;
        }

        if (Math.Abs(a.Request.SideOffset - b.Request.SideOffset) > PointTolerance)
        {
            return false;
        }

        // Normalising first makes the dot product an angle test that does not depend on vector
        // length.
        var normalA = a.Request.Normal.Normalize();
        var normalB = b.Request.Normal.Normalize();
        if (normalA.Dot(normalB) < DirectionDotTolerance)
        {
            return false;
        }

        var directionA = a.Request.Direction.Normalize();
        var directionB = b.Request.Direction.Normalize();
        return directionA.Dot(directionB) >= DirectionDotTolerance;
    }
}
