/*
 * Computes a unit normal as the cross product of axis and direction, then writes it back as the
 * frame's orientation or as the segment's placement normal, keeping the segment's start and axis.
 */
using System;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;

namespace App.Segments
{
    public static class FrameOrienter
    {
        public static ChangedSegment AlignFrame(ChangedSegment frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException(StringTable.FrameArgumentName());
            }

            Vector3D normal = frame.Axis.Cross(frame.Direction).Normalize();

            return frame.WithOrientation(normal);
        }

        public static Segment2 AlignSegment(Segment2 segment)
        {
            if (segment == null)
            {
                throw new ArgumentNullException(StringTable.CachedText232());
            }

            // The operands are in the reverse order from AlignFrame, so the same two vectors give
            // the opposite normal.
            Vector3D normal = segment.Direction.Cross(segment.Axis).Normalize();

            return segment.WithPlacement(segment.Start, normal, segment.Axis);
        }
    }
}
