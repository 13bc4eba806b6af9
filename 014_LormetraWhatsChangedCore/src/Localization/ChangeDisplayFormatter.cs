/*
 * Turns stored change records into display strings through an IPluginStrings instance, choosing a
 * label from aggregation state, primary type and the highest-priority tag. Change details are
 * stored as English canonical text joined by "; ". They are localized through
 * ChangeDetailsLocalizer and can then be shown as bulleted lines. GetDetailRank classifies each
 * detail segment by its label prefix in English or the localized form. SplitDetails uses those
 * ranks to pick the primary lines to show and moves the rest to a secondary list. The only shared
 * state is a read-only English strings instance used to recognize the canonical "document
 * unavailable" description.
 */
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core.Localization;

/// <summary>
/// Maps database ChangeRecord data to localized UI strings at presentation time only.
/// </summary>
public static class ChangeDisplayFormatter
{
    /// <summary>
    /// Stored descriptions are compared against this English instance, so recognizing them does not
    /// depend on the current UI locale.
    /// </summary>
    private static readonly EnglishPluginStrings EnglishCanonical = new EnglishPluginStrings();

    /// <summary>
    /// A positive ElementId always wins. A deleted record with only a previous id gets the
    /// localized former-id text, and anything else gets an empty string. For example, ElementId 0,
    /// Deleted and PreviousElementId 42 give strings.FormerElementId(42).
    /// </summary>
    public static string FormatElementId(ChangeRecord record, IPluginStrings strings) =>
        record.ElementId > 0
            ? $"ID: {record.ElementId}"
            : record.PrimaryType == PrimaryChangeType.Deleted && record.PreviousElementId > 0
                ? strings.FormerElementId(record.PreviousElementId)
                : string.Empty;

    public static string FormatChangeType(ChangeRecord record, IPluginStrings strings)
    {
        // Aggregated records are checked before PrimaryType, so their primary type is not used for
        // the label.
        if (record.IsAggregated)
            return strings.ChangeTypeLinkReplaced;

        // A Modified record with tags shows the tag with the lowest priority number. For example,
        // tags {Geometry, Level} rank 6 and 2, so Level's description is shown. Unlisted primary
        // types give an empty string.
        return record.PrimaryType switch
        {
            PrimaryChangeType.Added => strings.ChangeTypeAdded,
            PrimaryChangeType.Deleted => strings.ChangeTypeDeleted,
            PrimaryChangeType.Modified when record.Tags.Count == 0 => strings.ChangeTypeModified,
            PrimaryChangeType.Modified => LocalizeTag(record.Tags.OrderBy(GetTagPriority).First(), strings),
            _ => string.Empty
        };
    }

    /// <summary>
    /// A lower number means the tag is shown first, and any tag outside the seven listed sorts last
    /// with 8.
    /// </summary>
    private static int GetTagPriority(ChangeTag tag) => tag switch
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

    private static string LocalizeTag(ChangeTag tag, IPluginStrings strings) => tag switch
    {
        ChangeTag.Type => strings.DescriptionTypeChanged,
        ChangeTag.Level => strings.DescriptionLevelChanged,
        ChangeTag.Phase => strings.DescriptionPhaseChanged,
        ChangeTag.Location => strings.DescriptionLocationChanged,
        ChangeTag.Dimensions => strings.DescriptionDimensionsChanged,
        ChangeTag.Geometry => strings.DescriptionGeometryChanged,
        ChangeTag.Parameters => strings.DescriptionParametersChanged,
        _ => strings.ChangeTypeModified
    };

    /// <summary>
    /// This is the short-label counterpart of LocalizeTag and uses the same fallback to the generic
    /// modified text for unlisted tags.
    /// </summary>
    private static string LocalizeTagShort(ChangeTag tag, IPluginStrings strings) => tag switch
    {
        ChangeTag.Type => strings.TagType,
        ChangeTag.Level => strings.TagLevel,
        ChangeTag.Phase => strings.TagPhase,
        ChangeTag.Location => strings.TagLocation,
        ChangeTag.Dimensions => strings.TagDimensions,
        ChangeTag.Geometry => strings.TagGeometry,
        ChangeTag.Parameters => strings.TagParameters,
        _ => strings.ChangeTypeModified
    };

    public static string FormatDescription(ChangeRecord record, IPluginStrings strings)
    {
        // This tests AggregatedType for LinkReplaced specifically, whereas FormatChangeType tests
        // only IsAggregated.
        if (record.AggregatedType == AggregatedChangeType.LinkReplaced)
            return strings.DescriptionLinkFileReplaced;

        // A deleted record whose stored description matches the English canonical "document
        // unavailable" text gets its localized form. Unmatched primary types return the stored
        // description unchanged.
        return record.PrimaryType switch
        {
            PrimaryChangeType.Added => strings.DescriptionElementAdded,
            PrimaryChangeType.Deleted => IsDocumentUnavailable(record)
                ? strings.DescriptionDocumentUnavailable
                : strings.DescriptionElementRemoved,
            PrimaryChangeType.Modified when record.Tags.Count == 0 => strings.DescriptionModified,
            PrimaryChangeType.Modified => LocalizeTag(record.Tags.OrderBy(GetTagPriority).First(), strings),
            _ => record.Description
        };
    }

    /// <summary>
    /// Localizes the canonical English <see cref="ChangeRecord.ChangeDetails"/> for display.
    /// Storage always uses English; UI uses the plugin's current locale.
    /// </summary>
    public static string FormatChangeDetails(string canonicalDetails, IPluginStrings strings, bool multiline = false)
    {
        var display = ChangeDetailsLocalizer.Localize(canonicalDetails, strings);
        // Single-line mode and blank results are returned exactly as the localizer produced them.
        if (!multiline || string.IsNullOrWhiteSpace(display))
            return display;

        var parts = display.Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries);
        // A single segment is not bulleted. For example, "Type: A; Level: L1" becomes two lines,
        // "• Type: A" and "• Level: L1".
        if (parts.Length <= 1)
            return display;

        return string.Join(Environment.NewLine, parts.Select(p => "• " + p.Trim()));
    }

    /// <summary>Localizes a record's stored English canonical details.</summary>
    public static string FormatChangeDetails(ChangeRecord record, IPluginStrings strings, bool multiline = false) =>
        FormatChangeDetails(record.ChangeDetails, strings, multiline);

    /// <summary>
    /// Ranks a single detail line: 1 type, 2 level/phase, 3 location, 4 main dimension,
    /// 5 other parameter, 6 geometry, 7 derivative parameter.
    /// </summary>
    public static int GetDetailRank(string detailPart)
    {
        // Bulleted lines produced by FormatChangeDetails rank the same as plain ones because a
        // leading "• " is stripped.
        var text = detailPart.Trim();
        if (text.StartsWith("• "))
            text = text.Substring(2).Trim();

        // The prefix groups are tried in order and compared case-insensitively, so the first
        // matching group decides the rank.
        if (text.StartsWith("Type:", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("Тип:", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("Типоразмер:", StringComparison.OrdinalIgnoreCase))
            return 1;

        if (text.StartsWith("Level:", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("Уровень:", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("Phase:", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("Фаза:", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("Стадия:", StringComparison.OrdinalIgnoreCase))
            return 2;

        if (text.StartsWith("Moved:", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("Перемещено:", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("Смещение:", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("Location changed", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("Положение изменено", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("ΔX", StringComparison.OrdinalIgnoreCase))
            return 3;

        // Any other "name: value" line is ranked by its parameter name: 4 for a main dimension, 7
        // for a derivative and 5 otherwise. A colon at index 0 is not treated as a name separator.
        var colonIndex = text.IndexOf(':');
        if (colonIndex > 0)
        {
            var paramName = text.Substring(0, colonIndex).Trim();
            if (IsMainDimensionParameterName(paramName))
                return 4;
            if (IsDerivativeParameterName(paramName))
                return 7;
            return 5;
        }

        // Only the exact geometry text ranks 6, and any other line without a colon falls through
        // to 5.
        if (string.Equals(text, "Geometry changed", StringComparison.OrdinalIgnoreCase)
            || string.Equals(text, "Геометрия изменена", StringComparison.OrdinalIgnoreCase))
            return 6;

        return 5;
    }

    public static bool IsMainDimensionParameterName(string paramName) =>
        DimensionParameterClassifier.IsMainDimensionParameter(paramName);

    public static bool IsDerivativeParameterName(string paramName) =>
        DimensionParameterClassifier.IsDerivativeParameter(paramName);

    /// <summary>
    /// This is true for ranks 6 and 7, which means geometry lines as well as derivative parameters.
    /// </summary>
    public static bool IsDerivativeDetail(string detailPart) => GetDetailRank(detailPart) >= 6;

    /// <summary>Splits localized details into primary lines and the remaining secondary lines.</summary>
    public static (IReadOnlyList<string>, IReadOnlyList<string>) SplitDetails(string localizedDetails, int maxPrimary = 2)
    {
        // Blank input yields two empty lists rather than null.
        if (string.IsNullOrWhiteSpace(localizedDetails))
            return (Array.Empty<string>(), Array.Empty<string>());

        var parts = localizedDetails
            .Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Trim())
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .ToList();
        // A single segment becomes the only primary line, with no secondary lines.
        if (parts.Count <= 1)
            return (parts, Array.Empty<string>());

        // When a type change is present, the generic geometry line is removed from the parts.
        var hasTypeChange = parts.Any(p =>
            p.StartsWith("Type:", StringComparison.OrdinalIgnoreCase)
            || p.StartsWith("Тип:", StringComparison.OrdinalIgnoreCase)
            || p.StartsWith("Типоразмер:", StringComparison.OrdinalIgnoreCase));
        if (hasTypeChange)
        {
            parts.RemoveAll(p =>
                string.Equals(p, "Geometry changed", StringComparison.OrdinalIgnoreCase)
                || string.Equals(p, "Геометрия изменена", StringComparison.OrdinalIgnoreCase));
        }

        // The same geometry line is removed whenever a main-dimension line (rank 4) exists.
        var hasMainDimension = parts.Any(p => GetDetailRank(p) == 4);
        if (hasMainDimension)
        {
            parts.RemoveAll(p =>
                string.Equals(p, "Geometry changed", StringComparison.OrdinalIgnoreCase)
                || string.Equals(p, "Геометрия изменена", StringComparison.OrdinalIgnoreCase));
        }

        // The count is checked again because the removals may have left one line or none.
        if (parts.Count <= 1)
            return (parts, Array.Empty<string>());

        // OrderBy is stable, so lines of equal rank keep their original order.
        var ordered = parts.OrderBy(GetDetailRank).ToList();
        var mainParts = ordered.Where(p => GetDetailRank(p) < 6).ToList();
        var derivativeParts = ordered.Where(p => GetDetailRank(p) >= 6).ToList();

        List<string> primary;
        List<string> secondary;
        if (mainParts.Count > 0)
        {
            // If the top main line ranks 3 or better (type, level/phase or location), it is the
            // only primary line; otherwise up to maxPrimary lines are taken. For example, ranks
            // [4, 4, 5] with maxPrimary 2 make the two rank-4 lines primary, and the rank-5 line
            // and all derivatives become secondary.
            var primaryCount = GetDetailRank(mainParts[0]) <= 3 ? 1 : Math.Min(maxPrimary, mainParts.Count);
            primary = mainParts.Take(primaryCount).ToList();
            secondary = mainParts.Skip(primaryCount).Concat(derivativeParts).ToList();
        }
        else
        {
            // When only rank 6 and 7 lines remain, the first one becomes primary.
            primary = derivativeParts.Take(1).ToList();
            secondary = derivativeParts.Skip(1).ToList();
        }

        return (primary, secondary);
    }

    /// <summary>
    /// This needs an exact, case-sensitive match with the English canonical text.
    /// </summary>
    private static bool IsDocumentUnavailable(ChangeRecord record) =>
        string.Equals(
            record.Description,
            EnglishCanonical.DescriptionDocumentUnavailable,
            StringComparison.Ordinal);
}
