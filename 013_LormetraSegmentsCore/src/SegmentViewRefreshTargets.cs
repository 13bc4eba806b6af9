using System;
using System.Collections.Generic;

namespace Lormetra.Segments.Core
{
    /// <summary>
    /// Pure helper for Type Edit write-back: which saved views need a map refresh after an edit.
    /// Active view first, then other configured saved views that are actually placed in the model.
    /// </summary>
    public static class SegmentViewRefreshTargets
    {
        /// <summary>
        /// Returns distinct applicable view ids in order: the active view first, then configured
        /// views in their given order. A null active view or an empty configured list is allowed
        /// and can yield an empty list.
        /// </summary>
        public static IReadOnlyList<long> ResolveViewIds(
            long? activeViewId,
            IEnumerable<long> configuredViewIds,
            Func<long, bool> isApplicable)
        {
            if (isApplicable is null) throw new ArgumentNullException(nameof(isApplicable));

            var ordered = new List<long>();
            var seen = new HashSet<long>();

            // The active view goes through the same applicability test, so a non-placed active
            // view is skipped rather than forced first.
            if (activeViewId.HasValue
                && isApplicable(activeViewId.Value)
                && seen.Add(activeViewId.Value))
            {
                ordered.Add(activeViewId.Value);
            }

            foreach (var viewId in configuredViewIds)
            {
                // seen.Add drops a configured id equal to the active view or repeated earlier, so
                // each view is refreshed once.
                if (isApplicable(viewId) && seen.Add(viewId))
                    ordered.Add(viewId);
            }

            return ordered;
        }
    }
}
