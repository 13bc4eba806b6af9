using Lormetra.WhatsChanged.Core.Localization;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// Row filter for <see cref="ChangeQuery.Run"/>. Every criterion left null or empty matches all.
/// <see cref="ChangeType"/> takes the <c>--type</c> values (<see cref="ChangeQuery.ChangeTypeNames"/>, any case, or
/// <see cref="ChangeFilterKeys.All"/>); <see cref="ChangeQuery.LinkReplacedTypeName"/> selects the rows of replaced links.
/// <see cref="Text"/> is searched in the element, category, description and id, ignoring case.
/// </summary>
public sealed record ChangeFilter(
    string? ChangeType = null,
    string? DocumentKey = null,
    string? Category = null,
    string? Text = null)
{
    public static ChangeFilter All { get; } = new();

    public bool Matches(ChangeRecord record, bool inReplacedLink)
    {
        if (!string.IsNullOrEmpty(ChangeType) && !string.Equals(ChangeType, ChangeFilterKeys.All, StringComparison.OrdinalIgnoreCase))
        {
            var matchesType = string.Equals(ChangeType, ChangeQuery.LinkReplacedTypeName, StringComparison.OrdinalIgnoreCase)
                ? inReplacedLink
                : string.Equals(ChangeType, ChangeQuery.ChangeTypeName(record), StringComparison.OrdinalIgnoreCase);
            if (!matchesType)
                return false;
        }

        if (!string.IsNullOrEmpty(DocumentKey) && !string.Equals(DocumentKey, record.DocumentKey, StringComparison.Ordinal))
            return false;

        if (!string.IsNullOrEmpty(Category) && !string.Equals(Category, record.Category, StringComparison.OrdinalIgnoreCase))
            return false;

        if (string.IsNullOrWhiteSpace(Text))
            return true;

        var text = Text.Trim();
        return record.ElementName.Contains(text, StringComparison.OrdinalIgnoreCase)
            || record.Category.Contains(text, StringComparison.OrdinalIgnoreCase)
            || record.Description.Contains(text, StringComparison.OrdinalIgnoreCase)
            || record.UniqueId.Contains(text, StringComparison.OrdinalIgnoreCase)
            || (record.ElementId > 0 && record.ElementId.ToString(System.Globalization.CultureInfo.InvariantCulture) == text);
    }
}
