using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

/// <summary>
/// Revit-free geometry for segment footprints and snap projections (internal-first).
/// </summary>
public static class SegmentFootprint
{
    /// <summary>
    /// Sector scores are cosines, so 0.15 means two anchors whose cursor alignment differs by at
    /// most 0.15 are treated as a tie and resolved by the reference and edge rules.
    /// </summary>
    private const double SectorAmbiguityThreshold = 0.15;

    /// <summary>
    /// Width direction perpendicular to both <paramref name="direction"/> and <paramref name="normal"/>.
    /// </summary>
    public static Vector3D GetWidthDirection(Vector3D direction, Vector3D normal)
    {
        // Zero-length inputs fall back to world Z for the normal and world X for the direction, so
        // the result is never a zero vector.
        var n = normal.IsZeroLength ? new Vector3D(0, 0, 1) : normal.Normalize();
        var d = direction.IsZeroLength ? new Vector3D(1, 0, 0) : direction.Normalize();
        var width = n.Cross(d);
        // Direction parallel to the normal gives a zero cross product; crossing with world Y (or
        // world X when the normal is nearly Y) recovers a perpendicular.
        if (width.IsZeroLength)
        {
            var alternate = Math.Abs(n.Dot(new Vector3D(0, 1, 0))) < 0.9
                ? new Vector3D(0, 1, 0)
                : new Vector3D(1, 0, 0);
            width = n.Cross(alternate);
        }

        return width.IsZeroLength ? new Vector3D(0, 1, 0) : width.Normalize();
    }

    /// <summary>
    /// Geometry baseline (<paramref name="anchor"/> minus overlap along direction).
    /// </summary>
    public static Point3D GetGeometryOrigin(Point3D anchor, Vector3D direction, double overlapFeet)
    {
        var step = direction.IsZeroLength ? new Vector3D(1, 0, 0) : direction.Normalize();
        // Moves the start backwards by the overlap, so a segment with overlap 0.5 anchored at x=10
        // along +X starts its geometry at x=9.5.
        return anchor.Translate(step.Scale(-overlapFeet));
    }

    /// <summary>
    /// Four footprint corners: Start, End, EndFar, StartFar (internal feet, world XYZ).
    /// </summary>
    public static IReadOnlyList<Point3D> BuildCorners(
        Point3D anchor,
        Vector3D direction,
        Vector3D normal,
        double length,
        double width,
        bool isWidthMirrored = false,
        double overlap = 0,
        double sideOffset = 0)
    {
        var step = direction.IsZeroLength ? new Vector3D(1, 0, 0) : direction.Normalize();
        var start = GetGeometryOrigin(anchor, step, overlap);
        var widthSign = isWidthMirrored ? -1.0 : 1.0;
        var widthDir = GetWidthDirection(step, normal).Scale(widthSign);
        // Side offset shifts the start against the width direction, so a positive offset moves the
        // footprint away from the side it extends toward.
        if (Math.Abs(sideOffset) > 0)
        {
            var offsetDir = widthDir.IsZeroLength ? new Vector3D(0, 1, 0) : widthDir.Normalize();
            start = start.Translate(offsetDir.Scale(-sideOffset));
        }
        // Order Start, End, EndFar, StartFar walks the rectangle perimeter; callers relying on
        // corner indexes depend on this order.
        var end = start.Translate(step.Scale(length));
        var endFar = end.Translate(widthDir.Scale(width));
        var startFar = start.Translate(widthDir.Scale(width));

        return new[] { start, end, endFar, startFar };
    }

    /// <summary>
    /// Closest point on the finite segment [segmentStart, segmentEnd] to <paramref name="point"/>.
    /// </summary>
    public static Point3D ProjectPointOntoSegment(Point3D point, Point3D segmentStart, Point3D segmentEnd)
    {
        var lineDirection = segmentStart.VectorTo(segmentEnd);
        // A degenerate segment would divide by zero below, so its start is returned instead.
        if (lineDirection.IsZeroLength)
            return segmentStart;

        var toPoint = segmentStart.VectorTo(point);
        var t = toPoint.Dot(lineDirection) / lineDirection.Dot(lineDirection);
        // Clamping to [0,1] keeps the result on the finite segment; an unclamped t would project
        // onto the infinite line.
        t = Clamp(t, 0.0, 1.0);

        return segmentStart.Translate(lineDirection.Scale(t));
    }

    /// <summary>
    /// Distance from <paramref name="point"/> to the closest point on segment [segmentStart, segmentEnd].
    /// </summary>
    public static double DistancePointToSegment(
        Point3D point,
        Point3D segmentStart,
        Point3D segmentEnd) =>
        point.DistanceTo(ProjectPointOntoSegment(point, segmentStart, segmentEnd));

    /// <summary>
    /// Directions are parallel within <paramref name="maxAngleDegrees"/>.
    /// </summary>
    public static bool AreParallel(Vector3D a, Vector3D b, double maxAngleDegrees)
    {
        var ua = a.Normalize();
        var ub = b.Normalize();
        var cos = Math.Cos(maxAngleDegrees * Math.PI / 180.0);
        // Absolute dot means opposite directions also count as parallel; zero-length inputs are
        // not guarded here.
        return Math.Abs(ua.Dot(ub)) >= cos;
    }

    /// <summary>
    /// Directions are perpendicular within <paramref name="maxAngleDegrees"/>.
    /// </summary>
    public static bool ArePerpendicular(Vector3D a, Vector3D b, double maxAngleDegrees)
    {
        var ua = a.Normalize();
        var ub = b.Normalize();
        var sin = Math.Sin(maxAngleDegrees * Math.PI / 180.0);
        // Uses the sine of the tolerance because a perpendicular pair has dot near zero; 5 degrees
        // allows |dot| up to about 0.087.
        return Math.Abs(ua.Dot(ub)) <= sin;
    }

    /// <summary>
    /// Perpendicular distance from <paramref name="point"/> to the plane through
    /// <paramref name="planeOrigin"/> with unit (or non-zero) <paramref name="planeNormal"/>.
    /// </summary>
    public static double DistancePointToPlane(
        Point3D point,
        Point3D planeOrigin,
        Vector3D planeNormal) =>
        Math.Abs(point.VectorTo(planeOrigin).Dot(planeNormal.Normalize()));

    /// <summary>
    /// Removes duplicate points within tolerance (footprint corner dedup).
    /// </summary>
    public static IReadOnlyList<Point3D> DeduplicatePoints(
        IReadOnlyList<Point3D> points,
        double toleranceFeet)
    {
        if (points is null) throw new ArgumentNullException(nameof(points));

        var result = new List<Point3D>();
        foreach (var point in points)
        {
            // First occurrence wins; later points within tolerance of any kept point are dropped.
            // Cost is quadratic in the point count.
            if (result.All(p => p.DistanceTo(point) > toleranceFeet))
                result.Add(point);
        }

        return result;
    }

    /// <summary>
    /// Projects <paramref name="vector"/> onto the plane orthogonal to <paramref name="planeNormal"/>.
    /// </summary>
    public static Vector3D ProjectVectorOntoPlane(Vector3D vector, Vector3D planeNormal)
    {
        var n = planeNormal.Normalize();
        var along = n.Scale(vector.Dot(n));
        return new Vector3D(vector.X - along.X, vector.Y - along.Y, vector.Z - along.Z);
    }

    /// <summary>
    /// Closest point on a plane to <paramref name="point"/>.
    /// </summary>
    public static Point3D ProjectPointOntoPlane(
        Point3D point,
        Point3D planeOrigin,
        Vector3D planeNormal) =>
        planeOrigin.Translate(ProjectVectorOntoPlane(planeOrigin.VectorTo(point), planeNormal));

    /// <summary>
    /// Distance from the edge intersection point to <paramref name="target"/>, measured along the edge line.
    /// </summary>
    public static double DistanceAlongEdgeToPoint(
        Point3D pointOnEdge,
        Point3D edgeStart,
        Point3D edgeEnd,
        Point3D target)
    {
        var edgeDir = edgeStart.VectorTo(edgeEnd);
        if (edgeDir.IsZeroLength)
            return pointOnEdge.DistanceTo(target);

        var unit = edgeDir.Normalize();
        var originParam = edgeStart.VectorTo(pointOnEdge).Dot(unit);
        var targetParam = edgeStart.VectorTo(target).Dot(unit);
        // Compares projections onto the edge line only, so the offset of either point away from
        // the edge is ignored.
        return Math.Abs(originParam - targetParam);
    }

    /// <summary>
    /// Two finite segments run in parallel directions within angular tolerance.
    /// </summary>
    public static bool AreColinearSegments(
        Point3D segAStart,
        Point3D segAEnd,
        Point3D segBStart,
        Point3D segBEnd,
        double maxAngleDegrees)
    {
        var dirA = segAStart.VectorTo(segAEnd);
        var dirB = segBStart.VectorTo(segBEnd);
        if (dirA.IsZeroLength || dirB.IsZeroLength)
            return false;

        // Checks only direction, not that both segments lie on one line; opposite orientations are
        // accepted.
        return AreParallel(dirA, dirB, maxAngleDegrees) ||
               AreParallel(dirA, dirB.Negate(), maxAngleDegrees);
    }

    /// <summary>
    /// True when <paramref name="corner"/> is one end of the reference edge host anchor.
    /// </summary>
    public static bool IsReferenceEdgeEndpoint(
        Point3D corner,
        SnapPlacementContext context,
        double toleranceFeet)
    {
        return corner.DistanceTo(context.ReferenceEdgeStart) <= toleranceFeet ||
               corner.DistanceTo(context.ReferenceEdgeEnd) <= toleranceFeet;
    }

    /// <summary>
    /// Host-corner capture: cursor within direct radius, or near the reference-edge corner endpoint.
    /// </summary>
    public static bool IsInHostCornerCaptureZone(
        Point3D candidate,
        Point3D corner,
        SnapOptions options,
        SnapPlacementContext? context)
    {
        if (candidate.DistanceTo(corner) <= options.HostCornerToleranceFeet)
            return true;

        if (!context.HasValue)
            return false;

        var ctx = context.Value;
        // The along-edge test applies only when the corner is an endpoint of the reference edge,
        // within plane tolerance.
        if (!IsReferenceEdgeEndpoint(corner, ctx, options.PlaneToleranceFeet))
            return false;

        var alongEdge = DistanceAlongEdgeToPoint(
            candidate,
            ctx.ReferenceEdgeStart,
            ctx.ReferenceEdgeEnd,
            corner);

        // Lets a cursor sliding along the reference edge capture the corner from farther away than
        // the direct radius.
        return alongEdge <= options.CornerApproachFeet;
    }

    /// <summary>
    /// Cursor distance for switch/pin decisions; may use along-reference-edge distance near edge corners.
    /// </summary>
    public static double EffectiveHostCornerDistance(
        Point3D candidate,
        Point3D corner,
        SnapOptions options,
        SnapPlacementContext? context)
    {
        var directDistance = candidate.DistanceTo(corner);
        if (!context.HasValue)
            return directDistance;

        var ctx = context.Value;
        if (!IsReferenceEdgeEndpoint(corner, ctx, options.PlaneToleranceFeet))
            return directDistance;

        var alongEdge = DistanceAlongEdgeToPoint(
            candidate,
            ctx.ReferenceEdgeStart,
            ctx.ReferenceEdgeEnd,
            corner);

        // The smaller of direct and along-edge distance, so approaching along the edge counts as
        // closer.
        return Math.Min(directDistance, alongEdge);
    }

    /// <summary>
    /// Angular affinity of cursor direction for the footprint extending along <paramref name="anchorDirection"/>.
    /// </summary>
    public static double HostCornerSectorScore(
        Point3D corner,
        Point3D candidate,
        Vector3D planeNormal,
        Vector3D anchorDirection)
    {
        var toCandidate = ProjectVectorOntoPlane(corner.VectorTo(candidate), planeNormal);
        // Cursor directly over the corner, or offset only along the normal, gives a neutral score
        // of 0.
        if (toCandidate.IsZeroLength)
            return 0;

        return toCandidate.Normalize().Dot(anchorDirection.Normalize());
    }

    /// <summary>
    /// Signed angle in degrees from <paramref name="from"/> to <paramref name="to"/> around <paramref name="planeNormal"/>.
    /// </summary>
    public static double SignedAngleDegrees(Vector3D from, Vector3D to, Vector3D planeNormal)
    {
        var u = from.Normalize();
        var v = to.Normalize();
        var cross = u.Cross(v);
        var sin = cross.Dot(planeNormal.Normalize());
        var cos = u.Dot(v);
        // Atan2 gives a result in (-180, 180], signed by rotation about the plane normal.
        return Math.Atan2(sin, cos) * 180.0 / Math.PI;
    }

    /// <summary>
    /// Picks the façade axis whose cursor sector best matches at a host corner.
    /// Ties favor alignment with the reference direction, then colinear reference-edge alignment, then the earlier anchor.
    /// </summary>
    public static SegmentSnapAnchor SelectBestHostCornerAnchor(
        Point3D corner,
        Point3D candidate,
        Vector3D planeNormal,
        IReadOnlyList<SegmentSnapAnchor> anchorsAtCorner,
        SnapPlacementContext? context,
        double maxSideAngleDegrees,
        Vector3D? referenceDirection = null)
    {
        // Empty input throws because the first anchor seeds the search.
        if (anchorsAtCorner.Count == 0)
            throw new ArgumentException("At least one anchor at corner is required.", nameof(anchorsAtCorner));

        var best = anchorsAtCorner[0];
        var bestScore = HostCornerSectorScore(corner, candidate, planeNormal, best.Direction);
        var bestOnEdge = IsReferenceEdgeDirection(best, context, maxSideAngleDegrees);
        var bestMatchesRef = IsParallelToReference(best.Direction, referenceDirection, maxSideAngleDegrees);

        for (var i = 1; i < anchorsAtCorner.Count; i++)
        {
            var candidateAnchor = anchorsAtCorner[i];
            var score = HostCornerSectorScore(corner, candidate, planeNormal, candidateAnchor.Direction);
            var onEdge = IsReferenceEdgeDirection(candidateAnchor, context, maxSideAngleDegrees);
            var matchesRef = IsParallelToReference(candidateAnchor.Direction, referenceDirection, maxSideAngleDegrees);

            // A clear win by more than the ambiguity threshold replaces the best outright,
            // skipping tie rules.
            if (score > bestScore + SectorAmbiguityThreshold)
            {
                best = candidateAnchor;
                bestScore = score;
                bestOnEdge = onEdge;
                bestMatchesRef = matchesRef;
                continue;
            }

            // Ambiguous sectors at ~90°: prefer cursor toward the host reference segment.
            if (Math.Abs(score - bestScore) <= SectorAmbiguityThreshold)
            {
                // Within the ambiguity band, matching the reference direction outranks a slightly
                // higher score.
                if (matchesRef && !bestMatchesRef)
                {
                    best = candidateAnchor;
                    bestScore = score;
                    bestOnEdge = onEdge;
                    bestMatchesRef = matchesRef;
                    continue;
                }

                // With equal reference match, lying on the reference edge breaks the tie.
                if (matchesRef == bestMatchesRef && onEdge && !bestOnEdge)
                {
                    best = candidateAnchor;
                    bestScore = score;
                    bestOnEdge = onEdge;
                    bestMatchesRef = matchesRef;
                    continue;
                }

                // Nor is a reference-aligned, then an edge-aligned, best given up within the band.
                if (bestMatchesRef && !matchesRef)
                    continue;
                if (matchesRef == bestMatchesRef && bestOnEdge && !onEdge)
                    continue;
            }

            // Otherwise a strictly higher score wins, and an exact tie falls to reference-edge
            // alignment; remaining ties keep the earlier anchor.
            if (score > bestScore + 1e-6)
            {
                best = candidateAnchor;
                bestScore = score;
                bestOnEdge = onEdge;
                bestMatchesRef = matchesRef;
            }
            else if (Math.Abs(score - bestScore) <= 1e-6 && onEdge && !bestOnEdge)
            {
                best = candidateAnchor;
                bestScore = score;
                bestOnEdge = onEdge;
                bestMatchesRef = matchesRef;
            }
        }

        return best;
    }

    /// <summary>
    /// True when <paramref name="direction"/> runs along the host reference edge.
    /// </summary>
    public static bool IsReferenceEdgeDirection(
        Vector3D direction,
        SnapPlacementContext context,
        double maxSideAngleDegrees)
    {
        var edgeDir = context.ReferenceEdgeStart.VectorTo(context.ReferenceEdgeEnd);
        if (edgeDir.IsZeroLength)
            return false;

        return AreParallel(direction, edgeDir, maxSideAngleDegrees) ||
               AreParallel(direction, edgeDir.Negate(), maxSideAngleDegrees);
    }

    private static bool IsParallelToReference(
        Vector3D direction,
        Vector3D? referenceDirection,
        double maxSideAngleDegrees)
    {
        // A missing or zero-length reference direction never matches, so it cannot influence the
        // tie rules.
        if (!referenceDirection.HasValue || referenceDirection.Value.IsZeroLength)
            return false;

        var reference = referenceDirection.Value;
        return AreParallel(direction, reference, maxSideAngleDegrees) ||
               AreParallel(direction, reference.Negate(), maxSideAngleDegrees);
    }

    private static bool IsReferenceEdgeDirection(
        SegmentSnapAnchor anchor,
        SnapPlacementContext? context,
        double maxSideAngleDegrees)
    {
        if (!context.HasValue)
            return false;

        var ctx = context.Value;
        return AreColinearSegments(
            ctx.ReferenceEdgeStart,
            ctx.ReferenceEdgeEnd,
            anchor.EdgeStart,
            anchor.EdgeEnd,
            maxSideAngleDegrees);
    }

    /// <summary>
    /// True when the snapped raw direction rotates far enough from <paramref name="lastDirection"/>
    /// to switch façade axis; false when still safely on the committed axis.
    /// </summary>
    public static bool ShouldSwitchHostCornerDirection(
        Point3D corner,
        Point3D candidate,
        Vector3D planeNormal,
        Vector3D lastDirection,
        Vector3D rawDirection,
        double deadZoneDegrees)
    {
        var toCandidate = ProjectVectorOntoPlane(corner.VectorTo(candidate), planeNormal);
        if (toCandidate.IsZeroLength)
            return false;

        var angleFromLast = SignedAngleDegrees(lastDirection, toCandidate, planeNormal);
        // Half the angle from the last to the raw direction is the bisector between the two axes;
        // the dead zone adds hysteresis beyond it.
        var sectorCenter = SignedAngleDegrees(lastDirection, rawDirection, planeNormal) / 2.0;
        var switchThreshold = Math.Abs(sectorCenter) + deadZoneDegrees / 2.0;

        // Cursor on the opposite side of the last axis from the raw direction never triggers a
        // switch.
        if (Math.Sign(angleFromLast) != Math.Sign(sectorCenter) && Math.Abs(sectorCenter) > 1e-6)
            return false;

        return Math.Abs(angleFromLast) >= switchThreshold;
    }

    /// <summary>
    /// Flips <paramref name="faceNormal"/> when it points away from the view / camera.
    /// </summary>
    public static Vector3D OrientNormalTowardViewer(Vector3D faceNormal, Vector3D viewDirection)
    {
        var n = faceNormal.Normalize();
        var v = viewDirection.Normalize();
        // Ensures the normal faces the view direction side: a negative dot flips it.
        return n.Dot(v) < 0 ? n.Negate() : n;
    }

    private static double Clamp(double value, double lo, double hi) =>
        Math.Max(lo, Math.Min(hi, value));
}
