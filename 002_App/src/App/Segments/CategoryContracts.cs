/*
 * Works out how many instances of a segment category to produce, and narrows a list of segment ids
 * to those owned by one category. ResolveInstanceMode turns a global switch and a per-category
 * scope into an InstanceMode, which ResolveInstanceCount then turns into a number.
 * FilterByMatchingId looks up each id through a function the caller supplies and keeps the ids
 * whose segment has an OwnerId equal to the category id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;

namespace App.Segments
{
    public static class CountRules
    {
        public static InstanceMode ResolveInstanceMode(bool globalEnabled, SegmentScope categoryMode, bool canTreatAsSingle)
        {
            // canTreatAsSingle takes priority over every other input. A disabled global switch
            // also forces AllInstances before the category scope is read.
            if (canTreatAsSingle)
                return InstanceMode.AllInstances;
            if (!globalEnabled)
                return InstanceMode.AllInstances;

            switch (categoryMode)
            {
                case SegmentScope.DefaultOnly:
                    return InstanceMode.DefaultOnly;
                case SegmentScope.SingleInstance:
                    return InstanceMode.SingleInstance;
                case SegmentScope.LengthGroup:
                    return InstanceMode.LengthGroup;
                default:
                    return InstanceMode.AllInstances;
            }
        }

        public static int ResolveInstanceCount(InstanceMode mode, int requestedAmount, int? groupCount)
        {
            switch (mode)
            {
                case InstanceMode.SingleInstance:
                    return 1;
                case InstanceMode.LengthGroup:
                    // When groupCount is null this falls back to requestedAmount, and the result
                    // never drops below 1: groupCount null with requestedAmount 0 gives 1.
                    return Math.Max(1, groupCount ?? requestedAmount);
                case InstanceMode.DefaultOnly:
                    return 0;
                default:
                    // AllInstances and any unlisted mode pass the request through, clamping
                    // negative values to 0.
                    return Math.Max(0, requestedAmount);
            }
        }
    }

    public static class GuidFilter
    {
        public static IReadOnlyList<Guid> FilterByMatchingId(
            IEnumerable<Guid> ids,
            Guid categoryId,
            Func<Guid, Segment2> findById)
        {
            if (ids == null)
                throw new ArgumentNullException(nameof(ids));
            if (findById == null)
                throw new ArgumentNullException(nameof(findById));

            var result = new List<Guid>();
            foreach (var id in ids)
            {
                var segment = findById(id);
                // Ids whose lookup returns null are skipped rather than raising an error, and the
                // kept ids stay in input order.
                if (segment == null || segment.OwnerId != categoryId)
                    continue;

                result.Add(id);
            }

            return result;
        }
    }
}
