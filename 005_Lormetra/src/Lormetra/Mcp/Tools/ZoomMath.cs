using System;
using System.Collections.Generic;
using System.Globalization;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools
{
    // A point in model coordinates.

    internal readonly record struct ZoomPoint(double X, double Y, double Z);

    // Two opposite corners of a rectangle: the lower-left and the upper-right.

    internal readonly record struct ZoomCorners(ZoomPoint First, ZoomPoint Second);

    // Scaling, pure: no Revit in here.
    internal static class ZoomMath
    {
        /// <summary>
        /// Factor bounds: 0.05 zooms out 20 times, 20 zooms in 20 times.
        /// </summary>
        public const double MinFactor = 0.05;

        public const double MaxFactor = 20.0;

        // Two corners at the same spot still span something, so the rectangle that comes out of
        // them is never thinner than this, at scale 1.
        public const double MinHalfExtent = 0.5;

        // The rectangle stays where its centre is, scaled around it.
        public static ZoomCorners Scale(ZoomCorners corners, double factor)
        {
            CheckFactor(factor);

            // Each corner is moved toward or away from the midpoint, dividing by factor: factor 2
            // halves the extent, factor 0.5 doubles it.
            var centerX = (corners.First.X + corners.Second.X) / 2.0;
            var centerY = (corners.First.Y + corners.Second.Y) / 2.0;
            var centerZ = (corners.First.Z + corners.Second.Z) / 2.0;

            ZoomPoint Move(ZoomPoint p) => new ZoomPoint(
                centerX + (p.X - centerX) / factor,
                centerY + (p.Y - centerY) / factor,
                centerZ + (p.Z - centerZ) / factor);

            return new ZoomCorners(Move(corners.First), Move(corners.Second));
        }

        // The range is hard on both ends; NaN and infinity are refused too.
        public static void CheckFactor(double factor)
        {
            if (double.IsNaN(factor) || double.IsInfinity(factor) || factor < MinFactor || factor > MaxFactor)
            {
                throw new McpInvalidParamsException(
                    $"Argument 'factor' must be a number from {Text(MinFactor)} to {Text(MaxFactor)}: above 1 zooms in, below 1 zooms out.");
            }
        }

        // No scale means 1, a tight fit around the points; anything looser is the same picture
        // multiplied up.
        public static double CheckScale(double? scale)
        {
            // A null scale defaults to 1, while a given value below 1 is an error, so a scale can
            // only ever loosen the fit.
            if (scale is not double value)
            {
                return 1.0;
            }

            if (double.IsNaN(value) || double.IsInfinity(value) || value < 1.0 || value > MaxFactor)
            {
                throw new McpInvalidParamsException(
                    $"Argument 'scale' must be a number from 1 to {Text(MaxFactor)}: 1 fits the elements tightly, 2 shows twice as much around them.");
            }

            return value;
        }

        // The rectangle around a group of points as the camera looked at them. right and up are
        // the axes that picture runs along (unit vectors, normal to depth); the rectangle is laid
        // at the points' mean depth.
        public static ZoomCorners Frame(
            IReadOnlyList<ZoomPoint> points, ZoomPoint right, ZoomPoint up, double scale)
        {
            // With no points, the minimum and maximum would stay at the MaxValue and MinValue
            // starting values.
            if (points is null || points.Count == 0)
            {
                throw new ArgumentException("At least one point is required.", nameof(points));
            }

            // The depth axis, normal to the picture.
            var depth = Cross(right, up);

            // Extents are measured in the picture's own u and v axes, so the rectangle is aligned
            // with the view, not with the model axes.
            double minU = double.MaxValue, maxU = double.MinValue;
            double minV = double.MaxValue, maxV = double.MinValue;
            double centerW = 0.0;

            foreach (var p in points)
            {
                var u = Dot(p, right);
                var v = Dot(p, up);

                minU = Math.Min(minU, u);
                maxU = Math.Max(maxU, u);
                minV = Math.Min(minV, v);
                maxV = Math.Max(maxV, v);
                // Depth uses the average, not the midpoint, unlike u and v.
                centerW += Dot(p, depth);
            }

            var centerU = (minU + maxU) / 2.0;
            var centerV = (minV + maxV) / 2.0;
            // centerWorld is a depth coordinate along the depth axis, not a point.
            var centerWorld = centerW / points.Count;

            // Maps back to model space; this is exact only when right, up and depth are
            // orthonormal.
            ZoomPoint At(double u, double v) => new ZoomPoint(
                right.X * u + up.X * v + depth.X * centerWorld,
                right.Y * u + up.Y * v + depth.Y * centerWorld,
                right.Z * u + up.Z * v + depth.Z * centerWorld);

            // The minimum half extent is applied before scaling, so scale also widens the floor.
            var halfU = Math.Max((maxU - minU) / 2.0, MinHalfExtent) * scale;
            var halfV = Math.Max((maxV - minV) / 2.0, MinHalfExtent) * scale;

            return new ZoomCorners(At(centerU - halfU, centerV - halfV), At(centerU + halfU, centerV + halfV));
        }

        private static double Dot(ZoomPoint a, ZoomPoint b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        private static ZoomPoint Cross(ZoomPoint a, ZoomPoint b)
            => new ZoomPoint(
                a.Y * b.Z - a.Z * b.Y,
                a.Z * b.X - a.X * b.Z,
                a.X * b.Y - a.Y * b.X);

        private static string Text(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
