using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core
{
    /// <summary>
    /// Extent of a closed point set along one axis: <c>max(p·d) − min(p·d)</c> over the
    /// given points. The direction need NOT be normalised. Pure and UI-free.
    /// </summary>
    /// <remarks>
    /// Empty input, or a zero-length direction, measures as 0.
    /// </remarks>
    public static class SegmentAxisExtent
    {
        public static double Measure(IReadOnlyList<Point3D> points, Vector3D direction)
        {
            if (points == null) throw new ArgumentNullException(nameof(points));
            // Checked before Normalize, so a zero direction is never normalized and simply
            // measures 0.
            if (points.Count == 0 || direction.IsZeroLength) return 0.0;
            // Normalizing makes the result independent of the direction's length: (0,0,0) and
            // (3,4,0) along (0,2,0) measure 4, not 8.
            var d = direction.Normalize();
            var min = double.PositiveInfinity;
            var max = double.NegativeInfinity;
            foreach (var p in points)
            {
                var proj = p.X * d.X + p.Y * d.Y + p.Z * d.Z;
                if (proj < min) min = proj;
                if (proj > max) max = proj;
            }
            // A single point gives 0.
            return max - min;
        }
    }
}
