/*
 * Measures how far a set of points extends along a direction. It projects every point onto the
 * normalized direction and returns the distance between the smallest and largest projection.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;
namespace Core
{
    public static class ProjectionMath
    {
        public static double ProjectedSpan(
            IReadOnlyList<Point3D> endpoints,
            Vector3D direction)
        {
            if (endpoints == null)
            {
                throw new ArgumentNullException(nameof(endpoints));
            }

            // Empty input and a zero-length direction both return 0 instead of dividing by a zero
            // length.
            if (endpoints.Count == 0 || direction.IsZeroLength)
            {
                return 0d;
            }

            var normal = direction.Normalize();
            var minValue = double.PositiveInfinity;
            var maxValue = double.NegativeInfinity;

            foreach (var endpoint in endpoints)
            {
                // Dot product with the unit direction, giving the point's signed position along
                // that axis.
                var dot = endpoint.X * normal.X + endpoint.Y * normal.Y + endpoint.Z * normal.Z;
                if (dot < minValue)
                {
                    minValue = dot;
                }

                if (dot > maxValue)
                {
                    maxValue = dot;
                }
            }

            // A single point gives 0. Points (1,0,0) and (4,5,0) along direction (2,0,0) give 4
            // minus 1, which is 3.
            return maxValue - minValue;
        }
    }
}
