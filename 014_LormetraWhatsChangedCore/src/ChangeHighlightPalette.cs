/*
 * Maps change records to a display category, an RGB highlight color and a view filter name.
 * GetKind first checks for aggregation, then the primary change type, and for modifications picks
 * one tag by a fixed priority. GetRgb and GetFilterName are then keyed by that category, and the
 * focus constants share the same name prefix.
 */
namespace Lormetra.WhatsChanged.Core;

using Lormetra.WhatsChanged.Core.Models;

public static class ChangeHighlightPalette
{
    public const string FilterNamePrefix = "Lormetra.WhatsChanged.";

    /// <summary>First tag wins when several tags exist (priority order).</summary>
    public static ChangeDisplayKind GetKind(ChangeRecord record)
    {
        // Aggregation is checked before the change type, so an aggregated record is always
        // LinkReplaced whatever its PrimaryType.
        if (record.IsAggregated)
            return ChangeDisplayKind.LinkReplaced;

        return record.PrimaryType switch
        {
            PrimaryChangeType.Added => ChangeDisplayKind.Added,
            PrimaryChangeType.Deleted => ChangeDisplayKind.Deleted,
            PrimaryChangeType.Modified => MapModifiedKind(record.Tags),
            _ => ChangeDisplayKind.Unknown
        };
    }

    private static ChangeDisplayKind MapModifiedKind(IReadOnlyList<ChangeTag> tags)
    {
        if (tags.Count == 0)
            return ChangeDisplayKind.Modified;

        // A lower number wins. Tags Parameters (7) and Location (4) yield Location. OrderBy is
        // stable, so equal priorities keep the list order.
        var tag = tags.Count == 1
            ? tags[0]
            : tags
                .OrderBy(GetTagPriority)
                .First();

        return tag switch
        {
            ChangeTag.Type => ChangeDisplayKind.Type,
            ChangeTag.Level => ChangeDisplayKind.Level,
            ChangeTag.Phase => ChangeDisplayKind.Phase,
            ChangeTag.Location => ChangeDisplayKind.Location,
            ChangeTag.Dimensions => ChangeDisplayKind.Dimensions,
            ChangeTag.Geometry => ChangeDisplayKind.Geometry,
            ChangeTag.Parameters => ChangeDisplayKind.Parameters,
            _ => ChangeDisplayKind.Modified
        };
    }

    private static int GetTagPriority(ChangeTag tag)
        => tag switch
        {
            ChangeTag.Type => 1,
            ChangeTag.Level => 2,
            ChangeTag.Phase => 3,
            ChangeTag.Location => 4,
            ChangeTag.Dimensions => 5,
            ChangeTag.Geometry => 6,
            ChangeTag.Parameters => 7,
            _ => 8
        };

    /// <summary>
    /// Location and Modified share the same color, and any unmapped kind falls back to gray.
    /// </summary>
    public static (byte R, byte G, byte B) GetRgb(ChangeDisplayKind kind)
        => kind switch
        {
            ChangeDisplayKind.Added => (34, 197, 94),
            ChangeDisplayKind.Deleted => (239, 68, 68),
            ChangeDisplayKind.Location => (245, 158, 11),
            ChangeDisplayKind.Dimensions => (14, 165, 233),
            ChangeDisplayKind.Parameters => (249, 115, 22),
            ChangeDisplayKind.Type => (236, 72, 153),
            ChangeDisplayKind.Geometry => (168, 85, 247),
            ChangeDisplayKind.Level => (20, 184, 166),
            ChangeDisplayKind.Phase => (139, 92, 246),
            ChangeDisplayKind.LinkReplaced => (59, 130, 246),
            ChangeDisplayKind.Modified => (245, 158, 11),
            _ => (156, 163, 175)
        };

    public const string FocusDimFilterName = "Lormetra.WhatsChanged.FocusDim";
    public const string FocusHighlightFilterName = "Lormetra.WhatsChanged.FocusHighlight";
    public const int FocusDimTransparency = 85;

    /// <summary>
    /// The filter name is the prefix plus the enum member name, e.g.
    /// "Lormetra.WhatsChanged.Location". Renaming a member therefore renames its view filter.
    /// </summary>
    public static string GetFilterName(ChangeDisplayKind kind)
        => FilterNamePrefix + kind;
}
