/*
 * Maps catalog types to display colors from a fixed RGB table, keeping colors apart both exactly
 * and by a Manhattan-distance threshold. Each entry point turns the colors already taken into a
 * set of RGB byte tuples. A first-fit scan then walks the table in order and returns the earliest
 * entry that neither equals nor sits within the threshold of any taken color. When no entry is
 * free, a cyclic index lookup keyed by the number of distinct taken colors is used instead.
 * RepairDuplicateCheckColors applies the same rule to each definition in turn, growing the set as
 * it goes.
 */
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

using System.Collections.Generic;
using System.Linq;

/// <summary>Color-by-Type: persistent catalog slot indices → unique colors.</summary>
public static class SegmentColorPalette
{
    /// <summary>Manhattan distance (R+G+B, 0..765) at or below which two catalog check colors count as too similar.</summary>
    private const int SimilarColorManhattanDistance = 20;

    // 129 colors; one per catalog slot.
    private static readonly SegmentColor[] Palette =
    [
        new(174, 199, 232),
        new(255, 187, 120),
        new(152, 223, 138),
        new(255, 152, 150),
        new(197, 176, 213),
        new(196, 156, 148),
        new(247, 182, 210),
        new(199, 199, 199),
        new(219, 219, 141),
        new(158, 218, 229),
        new(57, 59, 121),
        new(82, 84, 163),
        new(107, 110, 207),
        new(156, 158, 222),
        new(99, 121, 57),
        new(140, 162, 82),
        new(181, 207, 107),
        new(206, 219, 156),
        new(140, 109, 49),
        new(189, 158, 57),
        new(231, 186, 82),
        new(231, 203, 148),
        new(132, 60, 57),
        new(173, 73, 74),
        new(214, 97, 107),
        new(231, 150, 156),
        new(123, 65, 115),
        new(165, 81, 148),
        new(206, 109, 189),
        new(222, 158, 214),
        new(49, 130, 189),
        new(107, 174, 214),
        new(158, 202, 225),
        new(198, 219, 239),
        new(230, 85, 13),
        new(253, 141, 60),
        new(253, 174, 107),
        new(253, 208, 162),
        new(49, 163, 84),
        new(116, 196, 118),
        new(161, 217, 155),
        new(199, 233, 192),
        new(117, 107, 177),
        new(158, 154, 200),
        new(188, 189, 220),
        new(218, 218, 235),
        new(99, 99, 99),
        new(150, 150, 150),
        new(189, 189, 189),
        new(217, 217, 217),
        new(228, 26, 28),
        new(55, 126, 184),
        new(77, 175, 74),
        new(152, 78, 163),
        new(255, 127, 0),
        new(255, 255, 51),
        new(166, 86, 40),
        new(247, 129, 191),
        new(153, 153, 153),
        new(102, 194, 165),
        new(252, 141, 98),
        new(141, 160, 203),
        new(231, 138, 195),
        new(166, 216, 84),
        new(255, 217, 47),
        new(229, 196, 148),
        new(179, 179, 179),
        new(141, 211, 199),
        new(255, 255, 179),
        new(190, 186, 218),
        new(251, 128, 114),
        new(128, 177, 211),
        new(253, 180, 98),
        new(179, 222, 105),
        new(252, 205, 229),
        new(188, 128, 189),
        new(204, 235, 197),
        new(255, 237, 111),
        new(166, 206, 227),
        new(133, 193, 233),
        new(178, 223, 138),
        new(51, 160, 44),
        new(251, 154, 153),
        new(227, 26, 28),
        new(253, 191, 111),
        new(202, 178, 214),
        new(106, 61, 154),
        new(255, 255, 153),
        new(177, 89, 40),
        new(27, 158, 119),
        new(217, 95, 2),
        new(117, 112, 179),
        new(231, 41, 138),
        new(102, 166, 30),
        new(230, 171, 2),
        new(166, 118, 29),
        new(102, 102, 102),
        new(127, 201, 127),
        new(190, 174, 212),
        new(253, 192, 134),
        new(56, 108, 176),
        new(240, 2, 127),
        new(191, 91, 23),
        new(251, 180, 174),
        new(179, 205, 227),
        new(222, 203, 228),
        new(254, 217, 166),
        new(255, 255, 204),
        new(229, 216, 189),
        new(253, 218, 236),
        new(242, 242, 242),
        new(179, 226, 205),
        new(253, 205, 172),
        new(203, 213, 232),
        new(244, 202, 228),
        new(230, 245, 201),
        new(255, 242, 174),
        new(241, 226, 204),
        new(31, 119, 180),
        new(255, 127, 14),
        new(44, 160, 44),
        new(214, 39, 40),
        new(148, 103, 189),
        new(140, 86, 75),
        new(227, 119, 194),
        new(127, 127, 127),
        new(188, 189, 34),
        new(23, 190, 207),
    ];

    /// <summary>
    /// Number of catalog slots (each type owns <c>Palette[slot]</c> for its lifetime).
    /// </summary>
    public static int Count => Palette.Length;

    /// <summary>
    /// New types: first palette entry whose RGB neither appears in nor is too similar to <paramref name="usedColors"/>.
    /// </summary>
    public static SegmentColor ForNewType(IEnumerable<SegmentColor> usedColors)
    {
        // Repeated colors in usedColors collapse in the set, so used.Count counts distinct colors,
        // not inputs.
        var used = ToKeySet(usedColors);
        // Earlier table entries win. If (255, 187, 120) is free it is returned before any later
        // entry. Once it is taken it also blocks (253, 191, 111), whose distance is 2 + 4 + 9 =
        // 15.
        if (TryFindFirstUnusedPaletteColor(used, out var candidate))
        {
            return candidate;
        }

        // Reached only when every table entry equals or is too close to a taken color. The cyclic
        // lookup picks by the count of distinct taken colors and does not check the result against
        // the set.
        return ForIndex(used.Count);
    }

    /// <summary>
    /// Assigns unique display colors to definitions that share the same persisted color (the first by mark keeps its color).
    /// </summary>
    public static IReadOnlyList<SegmentDefinition> RepairDuplicateCheckColors(
        IEnumerable<SegmentDefinition> definitions)
    {
        // Checked eagerly; an empty sequence simply yields an empty list.
        if (definitions is null)
        {
            throw new System.ArgumentNullException(nameof(definitions));
        }

        // Grows as definitions are visited, so each later definition is checked against every
        // color kept or assigned before it.
        var used = new HashSet<(byte R, byte G, byte B)>();
        var result = new List<SegmentDefinition>();

        // Sorting by mark decides who keeps a contested color: the mark that sorts first, ignoring
        // case, keeps it. LINQ OrderBy is stable, so equal marks keep their input order.
        foreach (var definition in definitions.OrderBy(d => d.Mark, System.StringComparer.OrdinalIgnoreCase))
        {
            // A color within the distance threshold of an earlier one also counts as a clash, not
            // only an exact repeat.
            if (!IsDuplicate(definition.Color, used))
            {
                Reserve(definition.Color, used);
                result.Add(definition);
                continue;
            }

            // Same first-fit-then-cycle rule as ForNewType, checked against the colors claimed so
            // far in this pass.
            var replacement = TryFindFirstUnusedPaletteColor(used, out var paletteColor)
                ? paletteColor
                : ForIndex(used.Count);
            Reserve(replacement, used);
            // The replacement is reserved before the next definition, so two clashing definitions
            // do not both receive the same table entry while a free one remains. With changes only
            // the color; every other field comes from the original definition.
            result.Add(definition.With(color: replacement));
        }

        // The list is in mark order, not in the caller's order.
        return result;
    }

    /// <summary>
    /// Slot for catalog row <paramref name="index"/> (0-based; cycles after <see cref="Count"/>).
    /// </summary>
    public static SegmentColor ForIndex(int index)
    {
        // The C# remainder keeps the sign of the dividend, so a negative index gives a negative n.
        // For a table of length L, index -1 gives n = -1, then (-1 + L) % L = L - 1, the last
        // entry; index L + 2 gives 2.
        var n = index % Palette.Length;
        // Adding the length before the second remainder maps n from the range -(L-1)..L-1 onto
        // 0..L-1.
        var i = (n + Palette.Length) % Palette.Length;
        return Palette[i];
    }

    /// <summary>True when two colors are exact duplicates or too close by Manhattan distance.</summary>
    public static bool IsTooSimilar(SegmentColor left, SegmentColor right)
    {
        // The bound is inclusive: a distance exactly equal to the threshold still counts as too
        // similar, and identical colors give 0.
        return ManhattanDistance(left, right) <= SimilarColorManhattanDistance;
    }

    private static bool TryFindFirstUnusedPaletteColor(
        HashSet<(byte R, byte G, byte B)> used,
        out SegmentColor color)
    {
        // Walks the table in declared order, so the result depends on entry order. Each candidate
        // costs a scan of the whole set.
        foreach (var candidate in Palette)
        {
            if (!IsDuplicate(candidate, used))
            {
                color = candidate;
                return true;
            }
        }

        // default is only a placeholder and is meaningless when the method returns false.
        color = default;
        return false;
    }

    private static bool IsDuplicate(SegmentColor color, HashSet<(byte R, byte G, byte B)> used)
    {
        // Exact hits are answered by the set lookup without the linear similarity scan.
        if (used.Contains((color.R, color.G, color.B)))
        {
            return true;
        }

        // Linear pass over all taken colors; each tuple is rebuilt into a SegmentColor only to
        // reuse the distance rule.
        foreach (var existing in used)
        {
            if (IsTooSimilar(color, new SegmentColor(existing.R, existing.G, existing.B)))
            {
                return true;
            }
        }

        return false;
    }

    private static HashSet<(byte R, byte G, byte B)> ToKeySet(IEnumerable<SegmentColor> colors)
    {
        var set = new HashSet<(byte R, byte G, byte B)>();
        foreach (var color in colors)
        {
            // Reserving through the shared helper keeps the tuple key shape identical to the one
            // IsDuplicate looks up.
            Reserve(color, set);
        }

        return set;
    }

    private static void Reserve(
        SegmentColor color,
        HashSet<(byte R, byte G, byte B)> used)
    {
        // HashSet.Add ignores a color already present, so reserving the same color twice does no
        // harm.
        used.Add((color.R, color.G, color.B));
    }

    private static int ManhattanDistance(SegmentColor left, SegmentColor right)
    {
        // Byte operands are promoted to int before subtracting, so a difference can be negative
        // and Abs applies without wraparound. For example, (174, 199, 232) against (158, 218, 229)
        // gives 16 + 19 + 3 = 38, which is not too similar.
        return System.Math.Abs(left.R - right.R)
               + System.Math.Abs(left.G - right.G)
               + System.Math.Abs(left.B - right.B);
    }
}
