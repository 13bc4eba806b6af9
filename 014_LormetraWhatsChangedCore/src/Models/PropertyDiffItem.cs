/*
 * Pairs a property's old and new values with an optional change tag.
 */
namespace Lormetra.WhatsChanged.Core.Models;

public sealed class PropertyDiffItem
{
    public string PropertyName { get; init; } = string.Empty;
    public string? OldValue { get; init; }
    public string? NewValue { get; init; }
    public ChangeTag? Tag { get; init; }

    /// <summary>
    /// Exact comparison, so null to whitespace is changed though neither added nor deleted.
    /// </summary>
    public bool IsChanged => OldValue != NewValue;
    public bool IsAdded => string.IsNullOrWhiteSpace(OldValue) && !string.IsNullOrWhiteSpace(NewValue);
    public bool IsDeleted => !string.IsNullOrWhiteSpace(OldValue) && string.IsNullOrWhiteSpace(NewValue);
}
