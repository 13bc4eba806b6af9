/*
 * Builds preview segments from a placement's frame and a profile, all sharing one fixed
 * identifier, and joins anchor lists for the segment builder.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;

namespace App.Segments
{
    public static class SegmentFactory
    {
        /// <summary>
        /// Parsed once when the class initializes, so text the Guid constructor cannot parse makes
        /// the type unusable.
        /// </summary>
        public static readonly Guid PreviewSegmentId = new Guid(StringTable.PreviewSegmentIdText());

        public static Segment2 CreateSegment(Placement placement, SegmentProfile profile)
        {
            ChangedSegment frame = placement.Frame;
            // Length comes from the profile's size rather than the frame, and the optional slots
            // stay null.
            Dimensions size = profile.Size;

            return new Segment2(
                PreviewSegmentId,
                profile.Id,
                frame.Start,
                frame.Axis,
                frame.Direction,
                size.Length,
                frame.IsLocked,
                frame.Inset,
                null,
                null,
                null,
                frame.Taper,
                null);
        }

        public static IReadOnlyList<Anchor> ConcatenateFragments(
            IReadOnlyList<Anchor> first,
            IReadOnlyList<Anchor> second)
        {
            // An empty first list returns the second list instance itself, while otherwise a new
            // list is built even when the second is empty.
            if (first.Count == 0)
            {
                return second;
            }

            List<Anchor> combined = new List<Anchor>(first.Count + second.Count);
            combined.AddRange(first);
            combined.AddRange(second);

            return combined;
        }
    }
}
