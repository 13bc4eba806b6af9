using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// Puts changes in display order: grouped by document in first-seen order, each document's rows
/// in the order the diff holds them. The order is stable, so change ids built on it stay the same.
/// </summary>
public static class ChangeRowGrouper
{
    public static IReadOnlyList<ChangeRecord> SortForDisplay(IReadOnlyList<ChangeRecord> changes)
        => changes.GroupBy(c => c.DocumentKey, StringComparer.Ordinal).SelectMany(g => g).ToList();
}
