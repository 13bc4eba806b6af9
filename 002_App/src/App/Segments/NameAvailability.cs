/*
 * Reports a mark as free when no profile other than the excluded one has that mark after trimming,
 * compared ordinally while ignoring case; a null, empty or whitespace name is never free.
 */
using System;
using System.Collections.Generic;
using Model;

namespace App.Segments
{
    /// <summary>
    /// Checks whether a mark is still free, optionally ignoring one profile.
    /// </summary>
    public static class NameAvailability
    {
        public static bool IsNameAvailable(string name, Guid? excludedId, IReadOnlyList<SegmentProfile> profiles)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            var trimmed = name.Trim();
            foreach (var profile in profiles)
            {
                // Skipping the excluded id lets a profile's own current mark count as free for
                // that profile.
                if (excludedId.HasValue && profile.Id == excludedId.Value)
                {
                    continue;
                }

                if (string.Equals(profile.Mark, trimmed, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
