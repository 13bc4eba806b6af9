/*
 * Returns the first profile whose mark equals the trimmed name under ordinal case-insensitive
 * comparison. It returns null when the name is null, empty or whitespace, or when nothing matches;
 * only the name is checked, so a null list throws when enumerated.
 */
using System;
using System.Collections.Generic;
using Model;

namespace App.Segments
{
    /// <summary>
    /// Finds a profile by its mark.
    /// </summary>
    public static class ModelLookup
    {
        public static SegmentProfile FindItemByName(string name, IReadOnlyList<SegmentProfile> profiles)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            var trimmed = name.Trim();
            foreach (var profile in profiles)
            {
                if (string.Equals(profile.Mark, trimmed, StringComparison.OrdinalIgnoreCase))
                {
                    return profile;
                }
            }

            return null;
        }
    }
}
