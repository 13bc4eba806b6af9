/*
 * Decides whether a segment's stored unique length should be replaced by its measured length.
 */
using System;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core
{
    /// <summary>
    /// Pure decision helper for <see cref="Commands.SyncToTypeLengthCommand"/> unique-length heal.
    /// </summary>
    public static class UniqueLengthHealDecision
    {
        /// <summary>
        /// 0.0001 ft is about 0.03 mm; smaller differences count as equal.
        /// </summary>
        public const double LengthToleranceFeet = 0.0001;

        public static bool ShouldHeal(
            LengthInheritanceMode mode,
            double storedLengthFeet,
            double measuredLengthFeet)
        {
            // Only segments in Unique mode are ever healed.
            if (mode != LengthInheritanceMode.Unique)
                return false;

            // A zero or negative measurement never triggers a heal.
            if (measuredLengthFeet <= 0)
                return false;

            return Math.Abs(storedLengthFeet - measuredLengthFeet) > LengthToleranceFeet;
        }
    }
}
