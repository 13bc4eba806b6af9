using System;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;

namespace App.Segments
{
    /// <summary>
    /// Color of a segment: its own for unique instances, otherwise the profile's paint color.
    /// </summary>
    public static class ColorResolver
    {
        public static SegmentColor ResolveSegmentColor(Segment2 segment, SegmentProfile profile)
        {
            if (segment == null)
            {
                throw new ArgumentNullException(StringTable.CachedText232());
            }

            if (profile == null)
            {
                throw new ArgumentNullException(StringTable.CachedText233());
            }

            // Only unique instances use their own color; every other sharing mode uses the
            // profile's paint color.
            return profile.Sharing == InstanceMode.Unique ? segment.Color : profile.PaintColor;
        }
    }
}
