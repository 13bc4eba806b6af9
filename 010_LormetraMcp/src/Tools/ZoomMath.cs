namespace Lormetra.Mcp.Tools;

using System;
using System.Collections.Generic;
using System.Globalization;
using Lormetra.Mcp.Protocol;

/// <summary>
/// The pure geometry behind <c>WindowTools</c>, kept apart so a self-test can prove it
/// without Revit: the frame around a set of points as seen along a direction, and that
/// rectangle pulled in or let out about its middle.
/// </summary>
internal static class ZoomMath
{
    /// <summary>
    /// The smallest factor a caller may ask for.
    /// </summary>
    public const double MinFactor = 0.05;

    /// <summary>
    /// The largest factor a caller may ask for.
    /// </summary>
    public const double MaxFactor = 20;

    /// <summary>
    /// The smallest half width or half height of the frame, in units, so a single point
    /// still has something to look at.
    /// </summary>
    public const double MinHalfExtent = 0.5;

    /// <summary>
    /// The corners with the rectangle scaled about its middle.
    /// </summary>
    /// <param name="corners">The frame.</param>
    /// <param name="factor">1 is unchanged, above 1 is closer, below 1 is further.</param>
    /// <returns>The scaled corners.</returns>
    public static ZoomCorners Scale(ZoomCorners corners, double factor)
    {
        // Checked first because dividing by zero, NaN or infinity would give corners that are not
        // finite.
        CheckFactor(factor);
        var centerX = 0.5 * (corners.First.X + corners.Second.X);
        var centerY = 0.5 * (corners.First.Y + corners.Second.Y);
        var centerZ = 0.5 * (corners.First.Z + corners.Second.Z);
        // Each corner moves toward the middle by the factor. With factor 2, a corner 10 units out
        // ends 5 units out, so the view zooms in.
        ZoomPoint Move(ZoomPoint p) =>
            new(
                centerX + (p.X - centerX) / factor,
                centerY + (p.Y - centerY) / factor,
                centerZ + (p.Z - centerZ) / factor);
        return new(Move(corners.First), Move(corners.Second));
    }

    /// <summary>
    /// Checks the factor a caller asked for. <c>NaN</c>, infinity and out of range are
    /// answers, not code errors.
    /// </summary>
    /// <param name="factor">The factor to check.</param>
    /// <exception cref="McpInvalidParamsException">The factor is out of reach.</exception>
    public static void CheckFactor(double factor)
    {
        // NaN fails every comparison, so the range test alone would let it through. It has to be
        // excluded on its own, and infinity with it.
        if (double.IsNaN(factor) || double.IsInfinity(factor) || factor < MinFactor || factor > MaxFactor)
        {
            throw new McpInvalidParamsException(
                $"Argument 'factor' must be a number from {Text(MinFactor)} to {Text(MaxFactor)}: above 1 zooms in, below 1 zooms out.");
        }
    }

    /// <summary>
    /// Checks the scale a caller asked for.
    /// </summary>
    /// <param name="scale">The scale in hand, or none.</param>
    /// <returns>The scale to use, defaulting to 1.</returns>
    /// <exception cref="McpInvalidParamsException">The scale is out of reach.</exception>
    public static double CheckScale(double? scale)
    {
        // When no scale is given, the frame fits the points tightly.
        if (!scale.HasValue)
        {
            return 1;
        }
        var value = scale.Value;
        // Unlike the factor, the scale never goes below 1, so the frame never cuts into the
        // points.
        if (double.IsNaN(value) || double.IsInfinity(value) || value < 1 || value > MaxFactor)
        {
            throw new McpInvalidParamsException(
                "Argument 'scale' must be a number from 1 to " + Text(MaxFactor) + ": 1 fits the elements tightly, 2 shows twice as much around them.");
        }
        return value;
    }

    /// <summary>
    /// The rectangle facing along <c>right</c> and <c>up</c> that holds the points. Along
    /// the third axis only the average of the points is kept.
    /// </summary>
    /// <param name="points">The points, at least one.</param>
    /// <param name="right">The direction that will lie across the screen.</param>
    /// <param name="up">The direction that will stand up the screen.</param>
    /// <param name="scale">How much larger the frame is than the points, 1 fits them.</param>
    /// <returns>The frame around the points, as seen along the cross product of <c>right</c> and <c>up</c>.</returns>
    public static ZoomCorners Frame(IReadOnlyList<ZoomPoint> points, ZoomPoint right, ZoomPoint up, double scale)
    {
        // With no points, the min and max would stay at double.MaxValue and double.MinValue and
        // give a meaningless frame.
        if (points == null || points.Count == 0)
        {
            throw new ArgumentException("At least one point is required.", nameof(points));
        }
        // The view direction is right × up. It is only a unit vector at right angles to both when
        // right and up are themselves unit length and at right angles, which the reconstruction in
        // At depends on.
        var depth = Cross(right, up);
        // The starting values sit at opposite extremes so that the first point replaces all four.
        var minRight = double.MaxValue;
        var maxRight = double.MinValue;
        var minUp = double.MaxValue;
        var maxUp = double.MinValue;
        var sumW = 0.0;
        foreach (var p in points)
        {
            var u = Dot(p, right);
            var v = Dot(p, up);
            minRight = Math.Min(minRight, u);
            maxRight = Math.Max(maxRight, u);
            minUp = Math.Min(minUp, v);
            maxUp = Math.Max(maxUp, v);
            sumW += Dot(p, depth);
        }
        var middleRight = 0.5 * (minRight + maxRight);
        var middleUp = 0.5 * (minUp + maxUp);
        // The depth is averaged rather than taken from the middle of a range, since the rectangle
        // needs only one plane.
        var centerW = sumW / points.Count;
        // This maps screen coordinates (u, v) and the depth back to model space. It is only exact
        // when right, up and depth form an orthonormal basis.
        ZoomPoint At(double u, double v) =>
            new(
                right.X * u + up.X * v + depth.X * centerW,
                right.Y * u + up.Y * v + depth.Y * centerW,
                right.Z * u + up.Z * v + depth.Z * centerW);
        // A single point or a flat row of points gives a half extent of 0. This raises it to 0.5
        // before scaling, so the frame is at least 1 by 1 units.
        var halfRight = Math.Max(0.5 * (maxRight - minRight), MinHalfExtent) * scale;
        var halfUp = Math.Max(0.5 * (maxUp - minUp), MinHalfExtent) * scale;
        return new(
            At(middleRight - halfRight, middleUp - halfUp),
            At(middleRight + halfRight, middleUp + halfUp));
    }

    private static double Dot(ZoomPoint a, ZoomPoint b) =>
        (a.X * b.X) + (a.Y * b.Y) + (a.Z * b.Z);

    private static ZoomPoint Cross(ZoomPoint a, ZoomPoint b) =>
        new(
            (a.Y * b.Z) - (a.Z * b.Y),
            (a.Z * b.X) - (a.X * b.Z),
            (a.X * b.Y) - (a.Y * b.X));

    private static string Text(double value) =>
        value.ToString("0.##", CultureInfo.InvariantCulture);
}
