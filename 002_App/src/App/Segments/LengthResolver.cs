using System;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;

namespace App.Segments
{
    /// <summary>
    /// Length and dimensions of a segment, taken from the segment for unique instances
    /// with a positive length, otherwise from the profile.
    /// </summary>
    public static class LengthResolver
    {
        public static double ResolveLength(Segment2 segment, SegmentProfile profile)
        {
            if (segment == null)
            {
                throw new ArgumentNullException(StringTable.CachedText232());
            }

            if (profile == null)
            {
                throw new ArgumentNullException(StringTable.CachedText233());
            }

            if (profile.Sharing == InstanceMode.Unique)
            {
                // A unique segment with a length of zero or less falls back to the profile length.
                return segment.Length > 0d ? segment.Length : profile.Size.Length;
            }

            return profile.Size.Length;
        }

        public static Dimensions ResolveDimensions(Segment2 segment, SegmentProfile profile)
        {
            var length = ResolveLength(segment, profile);
            // Only the length can come from the segment; width and thickness always come from the
            // profile.
            return new Dimensions(length, profile.Size.Width, profile.Size.Thickness);
        }
    }
}
