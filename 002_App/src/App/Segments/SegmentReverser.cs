/*
 * Reversal here only inverts the lock flag of a frame or segment through WithLocked, leaving
 * direction and axis alone, and a null argument throws.
 */
using System;
using Model;
using Resources;

namespace App.Segments
{
    public static class SegmentReverser
    {
        public static ChangedSegment ReverseFrame(ChangedSegment frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException(StringTable.FrameArgumentName());
            }

            return frame.WithLocked(!frame.IsLocked);
        }

        public static Segment2 ReverseSegment(Segment2 segment)
        {
            if (segment == null)
            {
                throw new ArgumentNullException(StringTable.CachedText232());
            }

            return segment.WithLocked(!segment.IsLocked);
        }
    }
}
