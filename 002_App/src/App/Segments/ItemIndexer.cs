/*
 * Reduces a list of elements to one entry per key, where the key depends on each element's shape:
 * a long id, a Guid, a Guid with a double, a Guid with text and RGB bytes, or a Guid alone.
 * Skipped shapes and shapes matching no case are dropped.
 */
using System;
using System.Collections.Generic;

namespace App.Segments
{
    public static class ItemIndexer
    {
        public static IReadOnlyList<Element2> BuildIndex(IReadOnlyList<Element2> items)
        {
            if (items == null) throw new ArgumentNullException(Resources.StringTable.eA());
            // Empty input returns a shared empty array rather than a new list.
            if (items.Count == 0) return System.Array.Empty<Element2>();

            var byId = new Dictionary<long, Element2>();
            var byGuid = new Dictionary<Guid, Element2>();
            var circles = new Dictionary<(Guid, double), Element2>();
            var texts = new Dictionary<(Guid, string, byte, byte, byte), Element2>();          // (Guid, text, r,g,b)
            var others = new Dictionary<Guid, Element2>();                                     // all other segments keyed by their Guid

            // Indexer assignment replaces, so a later element with an equal key overwrites an
            // earlier one; two circles with the same Guid and radius-like value 2.5 leave only the
            // second.
            foreach (var item in items)
            {
                // last wins for duplicates
                var shape = item.c();
                switch (shape)
                {
                    case I.SkippedShape _: break;
                    case I.IdShape _: byId[item.a()] = item; break;
                    case I.GuidShape _: byGuid[item.B()] = item; break;
                    case I.CircleShape circle: circles[(item.b(), circle.b())] = item; break;
                    case I.TextShape text: texts[(item.b(), text.C(), text.fmy().R, text.fmy().G, text.fmy().B)] = item; break;
                    // Tagged and keyed shapes share one table, so a later one of either kind with
                    // the same Guid replaces the earlier one.
                    case I.TaggedShape _: others[item.b()] = item; break;
                    case I.KeyedShape _: others[item.b()] = item; break;
                }
            }

            // Output is grouped table by table in this fixed order, not in input order.
            var result = new List<Element2>(byId.Count + byGuid.Count + circles.Count + texts.Count + others.Count);
            result.AddRange(byId.Values);
            result.AddRange(byGuid.Values);
            result.AddRange(circles.Values);
            result.AddRange(texts.Values);
            result.AddRange(others.Values);
            return result;
        }
    }
}
