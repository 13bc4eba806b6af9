/*
 * Decides whether two placements count as the same. The snap flag, corner and lock must match
 * exactly, start, inset and taper must be within 1e-6, and normalized direction and axis must
 * nearly agree.
 */
using System;
using Lormetra.Segments.Domain.ValueObjects;
using Model;

namespace App.Segments
{
    public static class SegmentComparer
    {
        private const double PointTolerance = 1e-06;
        /// <summary>
        /// A dot product of unit vectors of at least 0.999 means an angle under about 2.56 degrees,
        /// and opposite vectors give -1, so they never match.
        /// </summary>
        private const double DirectionDotTolerance = 0.999;

        public static bool AreSegmentsEquivalent(Placement first, Placement second)
        {
            if (first.IsSnapped != second.IsSnapped || first.Corner != second.Corner)
            {
                return false;
            }

            ChangedSegment a = first.Frame;
            ChangedSegment b = second.Frame;

            // Start points are compared by distance, so a shift of up to 1e-6 in any direction
            // still counts as equal.
            if (a.Start.DistanceTo(b.Start) > PointTolerance)
            {
                return false;
            }

            if (a.IsLocked != b.IsLocked)
            {
                return false;
            }

            if (Math.Abs(a.Inset - b.Inset) > PointTolerance)
            {
                return false;
            }

            if (Math.Abs(a.Taper - b.Taper) > PointTolerance)
            {
                return false;
            }

            Vector3D directionA = a.Direction.Normalize();
            Vector3D directionB = b.Direction.Normalize();
            if (directionA.Dot(directionB) < DirectionDotTolerance)
            {
                return false;
            }

            Vector3D axisA = a.Axis.Normalize();
            Vector3D axisB = b.Axis.Normalize();

            return axisA.Dot(axisB) >= DirectionDotTolerance;
        }
    }
}
