/*
 * Snaps a new segment's start point onto a reference edge at whole multiples of a step, counted
 * from an endpoint anchor. Apply projects the candidate start onto the edge. ResolveEndpointAnchor
 * then supplies the nearest start, end or host-corner snap anchor lying on that edge, or else the
 * nearer edge end. Apply rounds the distance along the edge from that anchor to the step, clamps
 * it to the edge, and rewrites the request only if the point actually moves.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

/// <summary>
/// Split-edge placement: keeps the new segment anchored to the reference edge
/// and snaps its position along that edge to step increments from the nearest endpoint anchor.
/// </summary>
public static class SegmentEdgeStepPlacement
{
    private const double MinEdgeLengthFeet = 1e-9;

    public static SegmentCreationRequest Apply(
        SegmentCreationRequest candidate,
        SnapPlacementContext context,
        IReadOnlyList<SegmentSnapAnchor>? planeAnchors,
        SnapOptions options)
    {
        if (candidate is null)
        {
            throw new ArgumentNullException(nameof(candidate));
        }

        var edgeStart = context.ReferenceEdgeStart;
        var edgeEnd = context.ReferenceEdgeEnd;
        var edgeVector = edgeStart.VectorTo(edgeEnd);
        var edgeLength = edgeVector.Length;
        // A near-zero edge has no usable direction and a non-positive step leaves nothing to round
        // to, so the request is returned untouched.
        if (edgeLength < MinEdgeLengthFeet || options.EdgeStepFeet <= 0d)
        {
            return candidate;
        }

        var edgeDirection = edgeVector.Normalize();
        var projectedStart = SegmentFootprint.ProjectPointOntoSegment(candidate.StartPoint, edgeStart, edgeEnd);
        var anchorPoint = ResolveEndpointAnchor(projectedStart, edgeStart, edgeEnd, planeAnchors, options);

        // t0 and t1 are signed distances along the edge from edgeStart, so the offset is measured
        // from the anchor, not from edgeStart.
        var t0 = edgeStart.VectorTo(anchorPoint).Dot(edgeDirection);
        var t1 = edgeStart.VectorTo(projectedStart).Dot(edgeDirection);
        var offset = t1 - t0;
        // Example with a step of 0.5 ft: anchor t0 = 0 and start t1 = 3.3 give offset 3.3; 3.3 /
        // 0.5 = 6.6 rounds to 7, so the snapped offset is 3.5. Anchor t0 = 10 and t1 = 9.2 give
        // -0.8; -1.6 rounds to -2, so the offset is -1.0 and t = 9.0.
        var snappedOffset = SnapQuantity(offset, options.EdgeStepFeet);
        // Rounding can step past either end of the edge; clamping keeps the result on the edge
        // segment.
        var clampedT = Clamp(t0 + snappedOffset, 0d, edgeLength);

        var snappedStart = edgeStart.Translate(edgeDirection.Scale(clampedT));
        // Even a zero snapped offset moves the start onto the edge line. The rewrite is skipped
        // only when the point is already within 1e-9 ft of its target.
        if (snappedStart.DistanceTo(candidate.StartPoint) <= MinEdgeLengthFeet)
        {
            return candidate;
        }

        return candidate.WithStartPoint(snappedStart);
    }

    private static Point3D ResolveEndpointAnchor(
        Point3D projectedStart,
        Point3D edgeStart,
        Point3D edgeEnd,
        IReadOnlyList<SegmentSnapAnchor>? planeAnchors,
        SnapOptions options)
    {
        Point3D? bestProjected = null;
        double bestDistance = double.MaxValue;
        // The larger of the two tolerances decides which anchors count as lying on the edge.
        var cornerTolerance = Math.Max(options.PlaneToleranceFeet, options.HostCornerToleranceFeet);

        if (planeAnchors is not null)
        {
            foreach (var anchor in planeAnchors)
            {
                if (!IsEndpointAnchor(anchor.Kind))
                {
                    continue;
                }

                var anchorEdgeDistance = SegmentFootprint.DistancePointToSegment(
                    anchor.Point,
                    edgeStart,
                    edgeEnd);
                // Anchors off the edge are ignored, so the step grid is always counted from a
                // point on this edge.
                if (anchorEdgeDistance > cornerTolerance)
                {
                    continue;
                }

                var anchorProjected = SegmentFootprint.ProjectPointOntoSegment(
                    anchor.Point,
                    edgeStart,
                    edgeEnd);
                var distance = projectedStart.DistanceTo(anchorProjected);
                // Strict less-than keeps the first anchor found when distances tie.
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestProjected = anchorProjected;
                }
            }
        }

        if (bestProjected.HasValue)
        {
            return bestProjected.Value;
        }

        var distanceToStart = projectedStart.DistanceTo(edgeStart);
        var distanceToEnd = projectedStart.DistanceTo(edgeEnd);
        // With no qualifying anchor, the nearer edge end becomes the anchor; an exact tie picks
        // edgeStart.
        return distanceToStart <= distanceToEnd ? edgeStart : edgeEnd;
    }

    private static bool IsEndpointAnchor(SnapAnchorKind kind)
    {
        return kind is SnapAnchorKind.Start
            or SnapAnchorKind.End
            or SnapAnchorKind.HostFaceCorner;
    }

    private static double SnapQuantity(double value, double step)
    {
        if (step <= 0d)
        {
            return value;
        }

        // AwayFromZero rounds halfway cases outward: -1.5 steps becomes -2 and 2.5 becomes 3.
        return Math.Round(value / step, MidpointRounding.AwayFromZero) * step;
    }

    private static double Clamp(double value, double min, double max)
    {
        if (value < min)
        {
            return min;
        }

        if (value > max)
        {
            return max;
        }

        return value;
    }
}
