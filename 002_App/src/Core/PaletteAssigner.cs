using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;

namespace Core
{
    /// <summary>
    /// Picks an auto-color for a segment that's visibly distinct from the colors
    /// already in use. The algorithm:
    ///
    ///   1. Compute the set of existing colors (by RGB tuple).
    ///   2. Walk the reference palette in fixed order and return the first color
    ///      that's NOT similar (Manhattan distance &lt;= 20) to anything already used.
    ///   3. If every palette color is similar to an existing one, fall back to the
    ///      palette entry indexed by the count of colors already used.
    /// </summary>
    public static class PaletteAssigner
    {
        /// <summary>
        /// Fixed order matters: the first palette entry not similar to a used color wins, so
        /// reordering entries changes which color new segments receive.
        /// </summary>
        private static readonly SegmentColor[] Palette =
        {
            new SegmentColor(174, 199, 232), new SegmentColor(255, 187, 120), new SegmentColor(152, 223, 138),
            new SegmentColor(255, 152, 150), new SegmentColor(197, 176, 213), new SegmentColor(196, 156, 148),
            new SegmentColor(247, 182, 210), new SegmentColor(199, 199, 199), new SegmentColor(219, 219, 141),
            new SegmentColor(158, 218, 229), new SegmentColor(57, 59, 121), new SegmentColor(82, 84, 163),
            new SegmentColor(107, 110, 207), new SegmentColor(156, 158, 222), new SegmentColor(99, 121, 57),
            new SegmentColor(140, 162, 82), new SegmentColor(181, 207, 107), new SegmentColor(206, 219, 156),
            new SegmentColor(140, 109, 49), new SegmentColor(189, 158, 57), new SegmentColor(231, 186, 82),
            new SegmentColor(231, 203, 148), new SegmentColor(132, 60, 57), new SegmentColor(173, 73, 74),
            new SegmentColor(214, 97, 107), new SegmentColor(231, 150, 156), new SegmentColor(123, 65, 115),
            new SegmentColor(165, 81, 148), new SegmentColor(206, 109, 189), new SegmentColor(222, 158, 214),
            new SegmentColor(49, 130, 189), new SegmentColor(107, 174, 214), new SegmentColor(158, 202, 225),
            new SegmentColor(198, 219, 239), new SegmentColor(230, 85, 13), new SegmentColor(253, 141, 60),
            new SegmentColor(253, 174, 107), new SegmentColor(253, 208, 162), new SegmentColor(49, 163, 84),
            new SegmentColor(116, 196, 118), new SegmentColor(161, 217, 155), new SegmentColor(199, 233, 192),
            new SegmentColor(117, 107, 177), new SegmentColor(158, 154, 200), new SegmentColor(188, 189, 220),
            new SegmentColor(218, 218, 235), new SegmentColor(99, 99, 99), new SegmentColor(150, 150, 150),
            new SegmentColor(189, 189, 189), new SegmentColor(217, 217, 217), new SegmentColor(228, 26, 28),
            new SegmentColor(55, 126, 184), new SegmentColor(77, 175, 74), new SegmentColor(152, 78, 163),
            new SegmentColor(255, 127, 0), new SegmentColor(255, 255, 51), new SegmentColor(166, 86, 40),
            new SegmentColor(247, 129, 191), new SegmentColor(153, 153, 153), new SegmentColor(102, 194, 165),
            new SegmentColor(252, 141, 98), new SegmentColor(141, 160, 203), new SegmentColor(231, 138, 195),
            new SegmentColor(166, 216, 84), new SegmentColor(255, 217, 47), new SegmentColor(229, 196, 148),
            new SegmentColor(179, 179, 179), new SegmentColor(141, 211, 199), new SegmentColor(255, 255, 179),
            new SegmentColor(190, 186, 218), new SegmentColor(251, 128, 114), new SegmentColor(128, 177, 211),
            new SegmentColor(253, 180, 98), new SegmentColor(179, 222, 105), new SegmentColor(252, 205, 229),
            new SegmentColor(188, 128, 189), new SegmentColor(204, 235, 197), new SegmentColor(255, 237, 111),
            new SegmentColor(166, 206, 227), new SegmentColor(133, 193, 233), new SegmentColor(178, 223, 138),
            new SegmentColor(51, 160, 44), new SegmentColor(251, 154, 153), new SegmentColor(227, 26, 28),
            new SegmentColor(253, 191, 111), new SegmentColor(202, 178, 214), new SegmentColor(106, 61, 154),
            new SegmentColor(255, 255, 153), new SegmentColor(177, 89, 40), new SegmentColor(27, 158, 119),
            new SegmentColor(217, 95, 2), new SegmentColor(117, 112, 179), new SegmentColor(231, 41, 138),
            new SegmentColor(102, 166, 30), new SegmentColor(230, 171, 2), new SegmentColor(166, 118, 29),
            new SegmentColor(102, 102, 102), new SegmentColor(127, 201, 127), new SegmentColor(190, 174, 212),
            new SegmentColor(253, 192, 134), new SegmentColor(56, 108, 176), new SegmentColor(240, 2, 127),
            new SegmentColor(191, 91, 23), new SegmentColor(251, 180, 174), new SegmentColor(179, 205, 227),
            new SegmentColor(222, 203, 228), new SegmentColor(254, 217, 166), new SegmentColor(255, 255, 204),
            new SegmentColor(229, 216, 189), new SegmentColor(253, 218, 236), new SegmentColor(242, 242, 242),
            new SegmentColor(179, 226, 205), new SegmentColor(253, 205, 172), new SegmentColor(203, 213, 232),
            new SegmentColor(244, 202, 228), new SegmentColor(230, 245, 201), new SegmentColor(255, 242, 174),
            new SegmentColor(241, 226, 204), new SegmentColor(31, 119, 180), new SegmentColor(255, 127, 14),
            new SegmentColor(44, 160, 44), new SegmentColor(214, 39, 40), new SegmentColor(148, 103, 189),
            new SegmentColor(140, 86, 75), new SegmentColor(227, 119, 194), new SegmentColor(127, 127, 127),
            new SegmentColor(188, 189, 34), new SegmentColor(23, 190, 207),
        };
        /// <summary>
        /// Two colors count as similar when the sum of their per-channel differences is at most 20,
        /// e.g. (174,199,232) and (180,205,240) differ by 6+6+8=20 and are similar.
        /// </summary>
        private const int SimilarColorManhattanDistance = 20;

        /// <summary>Number of colors in the reference palette.</summary>
        public static int PaletteSize => Palette.Length;

        /// <summary>
        /// Returns the color a NEW segment should be auto-assigned, given the colors of
        /// every existing segment in the document.
        /// </summary>
        public static SegmentColor AssignColors(IEnumerable<SegmentColor> existing)
        {
            // Duplicate existing colors collapse to one entry, so the fallback index counts
            // distinct colors rather than segments.
            var used = BuildUsedSet(existing);

            // Returns the first palette color that is not similar to any used color.
            if (TryFindDistinctColor(used, out var distinct))
            {
                return distinct;
            }

            // Only reached when every palette color is near a used one; the index wraps, so a
            // palette color may repeat a color already in use.
            return PaletteColorAt(used.Count);
        }

        /// <summary>
        /// Walks the profiles sorted by mark. A profile keeps its color unless that color
        /// is similar to one already taken, in which case it gets a fresh palette color.
        /// Returns every profile, in that order.
        /// </summary>
        public static IReadOnlyList<SegmentProfile> AssignColors(IEnumerable<SegmentProfile> segments)
        {
            // Throws on null input, while the single-color overload has no such check and would
            // fail inside the enumeration of a null sequence instead.
            if (segments == null)
            {
                throw new ArgumentNullException(nameof(segments));
            }

            // Grows as profiles are visited, so the first profile in mark order keeps its color
            // and later near-duplicates get recolored.
            var used = new HashSet<(byte R, byte G, byte B)>();
            var result = new List<SegmentProfile>();

            // Stable order: sorted by mark.
            foreach (var segment in segments.OrderBy(s => s.Mark, StringComparer.OrdinalIgnoreCase))
            {
                var color = segment.Color;

                // A color is kept only when it is not within the similarity distance of any color
                // already taken in this pass.
                if (!IsSimilarToUsed(color, used))
                {
                    used.Add((color.R, color.G, color.B));
                    result.Add(segment);
                    continue;
                }

                // Replace with a fresh palette color (or index-based fallback).
                var fresh = TryFindDistinctColor(used, out var distinctColor)
                    ? distinctColor
                    : PaletteColorAt(used.Count);
                // The replacement color is recorded too, so later profiles also stay clear of it.
                used.Add((fresh.R, fresh.G, fresh.B));
                // Only the color argument is set; the other nulls are passed for the remaining
                // properties.
                result.Add(segment.WithChanges(null, null, null, fresh, null, null, null, null, null, null, null));
            }

            return result;
        }

        private static bool TryFindDistinctColor(HashSet<(byte R, byte G, byte B)> used, out SegmentColor distinct)
        {
            foreach (var candidate in Palette)
            {
                if (!IsSimilarToUsed(candidate, used))
                {
                    distinct = candidate;
                    return true;
                }
            }

            distinct = default;
            return false;
        }

        private static bool IsSimilarToUsed(SegmentColor candidate, HashSet<(byte R, byte G, byte B)> used)
        {
            // Exact matches are caught by the hash lookup before the linear scan over every used
            // color.
            if (used.Contains((candidate.R, candidate.G, candidate.B)))
            {
                return true;
            }

            foreach (var (r, g, b) in used)
            {
                if (IsSimilarColor(candidate, new SegmentColor(r, g, b)))
                {
                    return true;
                }
            }

            return false;
        }

        private static HashSet<(byte R, byte G, byte B)> BuildUsedSet(IEnumerable<SegmentColor> existing)
        {
            var used = new HashSet<(byte R, byte G, byte B)>();
            foreach (var c in existing)
            {
                used.Add((c.R, c.G, c.B));
            }
            return used;
        }

        // ----------------------------------------------------------------------
        // Similarity + uniqueness helpers.
        // ----------------------------------------------------------------------

        public static bool IsSimilarColor(SegmentColor a, SegmentColor b)
        {
            // Channels are subtracted as ints, so the differences cannot wrap around as bytes
            // would.
            int dr = Math.Abs(a.R - b.R);
            int dg = Math.Abs(a.G - b.G);
            int db = Math.Abs(a.B - b.B);
            return (dr + dg + db) <= SimilarColorManhattanDistance;
        }

        /// <summary>
        /// Returns the palette color at <paramref name="index"/>, wrapped into the
        /// palette's range (negative values included).
        /// </summary>
        public static SegmentColor PaletteColorAt(int index)
        {
            // The double modulo keeps negative input in range, e.g. with N entries, -1 maps to
            // N-1, while 0 and N both map to 0.
            int idx = ((index % Palette.Length) + Palette.Length) % Palette.Length;
            return Palette[idx];
        }
    }
}
