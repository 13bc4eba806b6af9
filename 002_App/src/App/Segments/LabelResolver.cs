using System;
using Model;
using Resources;

namespace App.Segments
{
    /// <summary>
    /// Label of a segment: its own color code for unique instances, otherwise the profile's RAL code.
    /// </summary>
    public static class LabelResolver
    {
        public static string ResolveLabel(Segment2 segment, SegmentProfile profile)
        {
            if (segment == null)
            {
                throw new ArgumentNullException(StringTable.CachedText232());
            }

            if (profile == null)
            {
                throw new ArgumentNullException(StringTable.CachedText233());
            }

            // Unique instances use their own color code as the label, and all others use the
            // profile's RAL code.
            return profile.Sharing == InstanceMode.Unique ? segment.ColorCode : profile.RalCode;
        }
    }
}
