/*
 * Moves a changed segment's point onto an edge at a whole number of steps from a reference point.
 * SnapEndToEdge projects the point onto the edge and asks FindReferencePoint for the nearest
 * corner anchor in reach, or else the nearer edge end. It then rounds the offset between the two
 * with RoundToStep and keeps the result on the edge with Clamp.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;

namespace App.Segments
{
    /// <summary>
    /// Snaps the end point of a changed segment along an edge, in steps measured from
    /// the nearest corner anchor (or the nearer edge end).
    /// </summary>
    public static class EdgeSnapping
    {
        private const double MinEdgeLengthFeet = 1e-09;

        public static ChangedSegment SnapEndToEdge(ChangedSegment change, Segment edge, IReadOnlyList<Anchor> anchors, ProfileParameters parameters)
        {
            if (change == null)
            {
                throw new ArgumentNullException(StringTable.Eo());
            }

            var start = edge.Start;
            var end = edge.End;
            var edgeVector = start.VectorTo(end);
            var edgeLength = edgeVector.Length;

            // A near-zero edge has no direction to normalize, and a non-positive step has nothing
            // to round to, so either one returns the change unaltered.
            if (edgeLength < MinEdgeLengthFeet || parameters.Step <= 0d)
            {
                return change;
            }

            var direction = edgeVector.Normalize();
            var projected = GeometryMath.ClosestPointOnSegment(change.a(), start, end);
            var reference = FindReferencePoint(projected, start, end, anchors, parameters);
            // Both points become signed offsets along the edge from start. For example, with the
            // reference at 2, the projected point at 3.3 and a step of 0.5, delta is 1.3, which is
            // 2.6 steps and rounds to 3 steps. That gives offset 3.5, which is then clamped to
            // 0..10 on an edge 10 long.
            var referenceOffset = start.VectorTo(reference).Dot(direction);
            var projectedOffset = start.VectorTo(projected).Dot(direction);
            var delta = projectedOffset - referenceOffset;
            var snappedDelta = RoundToStep(delta, parameters.Step);
            var offset = Clamp(referenceOffset + snappedDelta, 0d, edgeLength);
            var snapped = start.Translate(direction.Scale(offset));

            // A snap within the tolerance of the current point returns the original change object
            // instead of building a new one.
            if (snapped.DistanceTo(change.a()) <= MinEdgeLengthFeet)
            {
                return change;
            }

            return change.A(snapped);
        }

        private static Point3D FindReferencePoint(Point3D projected, Point3D start, Point3D end, IReadOnlyList<Anchor> anchors, ProfileParameters parameters)
        {
            Point3D? best = null;
            var bestDistance = double.MaxValue;
            // Only corner anchors within the larger of Pitch and Offset of the edge qualify; the
            // one whose projection lies nearest the projected point wins, and the earlier one wins
            // on ties.
            var reach = Math.Max(parameters.Pitch, parameters.Offset);

            if (anchors != null)
            {
                foreach (var anchor in anchors)
                {
                    if (!IsCornerAnchor(anchor.A()))
                    {
                        continue;
                    }

                    if (GeometryMath.DistanceToSegment(anchor.a(), start, end) > reach)
                    {
                        continue;
                    }

                    var candidate = GeometryMath.ClosestPointOnSegment(anchor.a(), start, end);
                    var distance = projected.DistanceTo(candidate);
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = candidate;
                    }
                }
            }

            if (best.HasValue)
            {
                return best.Value;
            }

            // Without a qualifying anchor, the nearer edge end is used, with start winning a tie.
            return projected.DistanceTo(start) <= projected.DistanceTo(end) ? start : end;
        }

        private static bool IsCornerAnchor(CornerKind kind)
        {
            return kind == CornerKind.ElementCorner
                || kind == CornerKind.FaceCorner
                || kind == CornerKind.HostFaceCorner;
        }

        private static double RoundToStep(double value, double step)
        {
            if (step <= 0d)
            {
                return value;
            }

            return Math.Round(value / step, MidpointRounding.AwayFromZero) * step;
        }

        private static double Clamp(double value, double min, double max)
        {
            if (value < min)
            {
                return min;
            }

            return value > max ? max : value;
        }
    }
}
