/*
 * Finds and removes orphans in two repositories: items whose ids are not in a given set, and
 * markers that no item references through its owner id. Each remove method collects the full
 * orphan list first, then deletes, and returns how many it removed.
 */
using System;
using System.Collections.Generic;
using Model;

namespace Contracts
{
    public static class SegmentPruner
    {
        public static IReadOnlyList<Guid> FindMissingIds(
            IEnumerable<Guid> ids,
            IItemRepository items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            // A null ids sequence makes the HashSet constructor throw. Duplicate ids do no harm.
            var referencedIds = new HashSet<Guid>(ids);
            var orphans = new List<Guid>();
            foreach (var placement in items.GetAll())
            {
                if (!referencedIds.Contains(placement.Id()))
                {
                    orphans.Add(placement.Id());
                }
            }
            return orphans;
        }

        public static int RemoveMissingIds(IEnumerable<Guid> ids, IItemRepository items)
        {
            var orphans = FindMissingIds(ids, items);
            // Removal starts only after the scan has finished, so the repository is not changed
            // while it is being enumerated.
            foreach (var orphanId in orphans)
            {
                items.Remove(orphanId);
            }
            return orphans.Count;
        }

        public static IReadOnlyList<Guid> FindMissingIds(IMarkerRepository markers, IItemRepository items)
        {
            if (markers == null) throw new ArgumentNullException(nameof(markers));
            if (items == null) throw new ArgumentNullException(nameof(items));

            var referencedIds = new HashSet<Guid>();
            // A marker counts as referenced when at least one item names it as its owner.
            foreach (var placement in items.GetAll())
            {
                referencedIds.Add(placement.OwnerId());
            }

            var orphans = new List<Guid>();
            foreach (var definition in markers.GetAll())
            {
                if (!referencedIds.Contains(definition.Id()))
                {
                    orphans.Add(definition.Id());
                }
            }
            return orphans;
        }

        public static int RemoveMissingIds(IMarkerRepository markers, IItemRepository items)
        {
            var orphans = FindMissingIds(markers, items);
            foreach (var orphanId in orphans)
            {
                markers.Remove(orphanId);
            }
            return orphans.Count;
        }
    }
}
