/*
 * Offsets a segment shape through its Offset method, snapping offsets smaller than 1e-9 in
 * magnitude to exactly 0.0 and rejecting a null shape.
 */
using System;
using Model;
using Resources;

namespace App.Segments;

public static class ShapeOffsetHelper
{
    private const double ZeroToleranceFeet = 1e-9;

    public static ChangedSegment OffsetShape(ChangedSegment shape, double offset)
    {
        if (shape is null) throw new ArgumentNullException(StringTable.StringAt478());
        return System.Math.Abs(offset) < ZeroToleranceFeet
            ? shape.Offset(0.0)
            : shape.Offset(offset);
    }
}
