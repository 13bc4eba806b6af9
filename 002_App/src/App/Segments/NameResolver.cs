/*
 * Picks a segment's display name from the segment's note or the profile's description, depending
 * on the profile's sharing mode. Either value is passed through FilePathValidator.NormalizePath
 * before it is returned.
 */
using System;
using Model;
using Resources;

namespace App.Segments
{
    /// <summary>
    /// Name of a segment: its own note for unique instances, otherwise the profile's description.
    /// </summary>
    public static class NameResolver
    {
        public static string ResolveSegmentName(Segment2 segment, SegmentProfile profile)
        {
            if (segment == null)
            {
                throw new ArgumentNullException(StringTable.CachedText232());
            }

            if (profile == null)
            {
                throw new ArgumentNullException(StringTable.CachedText233());
            }

            return profile.Sharing == InstanceMode.Unique
                ? FilePathValidator.NormalizePath(segment.Note)
                : FilePathValidator.NormalizePath(profile.Description);
        }

        public static string PickName(string name, string fallback, bool strict)
        {
            // With strict set, a null name is returned as null; otherwise a null name falls back
            // to fallback.
            return strict ? name : name ?? fallback;
        }
    }
}
