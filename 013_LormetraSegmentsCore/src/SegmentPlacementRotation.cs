using System;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core;

/// <summary>Rotates segment bend direction (a quarter turn per press around the placement normal).</summary>
public static class SegmentPlacementRotation
{
    /// <summary>
    /// One 90° step; four steps return to the original direction. Uses
    /// <c>d ← d.Cross(normal).Normalize()</c>.
    /// </summary>
    public static SegmentCreationRequest RotateQuarterTurnClockwise(SegmentCreationRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // Crossing with the normal turns the direction 90° about it. Example: direction (1,0,0)
        // with normal (0,0,1) gives (0,-1,0). The direction must not be parallel to the normal.
        var rotatedDirection = request.Direction
            .Cross(request.Normal)
            .Normalize();
        return request.WithDirection(rotatedDirection);
    }

    public static Segment RotateQuarterTurnClockwise(Segment segment)
    {
        if (segment is null)
        {
            throw new ArgumentNullException(nameof(segment));
        }

        var rotatedDirection = segment.Direction
            .Cross(segment.Normal)
            .Normalize();

        // Only the direction changes. Start point and normal are kept.
        return segment.WithPlacement(
            segment.StartPoint,
            rotatedDirection,
            segment.Normal);
    }
}
