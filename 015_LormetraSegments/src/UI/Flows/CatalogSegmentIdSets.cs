/*
 * Compares two segment id lists as unordered sets. Two nulls count as equal; a single null does
 * not.
 */
using System;
using System.Collections.Generic;

namespace Lormetra.Segments.UI.Flows
{
    internal static class CatalogSegmentIdSets
    {
        /// <summary>Same ids in any order (one id is order-independent).</summary>
        public static bool AreSame(IReadOnlyList<Guid>? left, IReadOnlyList<Guid>? right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (left == null || right == null || left.Count != right.Count)
                return false;
            if (left.Count == 1)
                return left[0] == right[0];

            var remaining = new HashSet<Guid>(left);
            foreach (var id in right)
            {
                // Each id in right must remove one entry left over from left, so [a,a] against
                // [a,b] fails at b.
                if (!remaining.Remove(id))
                    return false;
            }

            return remaining.Count == 0;
        }
    }
}
