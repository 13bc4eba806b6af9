/*
 * Shifts a segment shape by an offset, or moves a point a distance along a direction. Any
 * magnitude under 1e-9 is treated as exactly zero.
 */
using System;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;

namespace App.Segments;

public static class GeometryHelper
{
    private const double ZeroToleranceFeet = 1e-9;

    public static ChangedSegment OffsetShape(ChangedSegment shape, double offset)
    {
        if (shape is null) throw new ArgumentNullException(StringTable.StringAt478());
        return System.Math.Abs(offset) < ZeroToleranceFeet
            ? shape.Translate(0.0)
            : shape.Translate(offset);
    }

    /// <summary>
    /// A near-zero distance returns the point unchanged, so in that case the direction is never
    /// normalized.
    /// </summary>
    public static Point3D MovePoint(Point3D point, Vector3D direction, double distance)
        => System.Math.Abs(distance) < ZeroToleranceFeet
            ? point
            : point.Translate(direction.Normalize().Scale(distance));
}
