using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// One resolvable change: its decorated id, its record, and whether it sits in a replaced link's element set.
/// </summary>
public sealed record ChangeRow(string ChangeId, ChangeRecord Record, bool InReplacedLink);

/// <summary>
/// Query-time filtering and pagination over a <see cref="PendingDiff"/>. The display order is the
/// store's logical order (<see cref="ChangeRowGrouper.SortForDisplay"/>); the numbering groups records whose
/// Revit <c>UniqueId</c> is shared — typically the old and new side of a modification.
/// </summary>
public static class ChangeQuery
{
    /// <summary>The value of <c>--type</c> selecting the synthetic link-replacement aggregates.</summary>
    public const string LinkReplacedTypeName = "LinkReplaced";

    private static readonly string[] KnownChangeTypes =
        { nameof(PrimaryChangeType.Added), nameof(PrimaryChangeType.Modified), nameof(PrimaryChangeType.Deleted), LinkReplacedTypeName };

    /// <summary>Known <c>--type</c> values, for help text and shell completion.</summary>
    public static IReadOnlyList<string> ChangeTypeNames => KnownChangeTypes;

    /// <summary>Whether <paramref name="value"/> is a valid <c>--type</c> value (any case).</summary>
    public static bool IsKnownChangeType(string value) =>
        value is not null && KnownChangeTypes.Any(t => string.Equals(t, value, StringComparison.OrdinalIgnoreCase));

    /// <summary>The change-type text a record is filtered by and printed with — its primary type, or the link-replacement aggregate.</summary>
    public static string ChangeTypeName(ChangeRecord record) => record.IsAggregated
        ? LinkReplacedTypeName
        : record.PrimaryType?.ToString() ?? string.Empty;

    /// <summary>
    /// Decorates a diff's non-aggregated records with change ids and link-membership flags, in display order. The same
    /// function backs result numbering (<c>l ls</c>) and id resolution (<c>l show</c>, <c>l grep</c>), so reads
    /// always agree.
    /// </summary>
    public static IReadOnlyList<ChangeRow> Rows(PendingDiff? diff)
    {
        if (diff is null || diff.Changes.Count == 0)
            return Array.Empty<ChangeRow>();

        // Document keys of the replaced links.
        var replacedLinkDocumentKeys = new HashSet<string>(
            diff.Changes.Where(c => c.IsAggregated).Select(c => c.DocumentKey),
            StringComparer.Ordinal);

        var duplicateCount = new Dictionary<string, int>(StringComparer.Ordinal);
        var rows = new List<ChangeRow>();
        // Aggregated records are only used to find replaced links above; they never get an id, so
        // they cannot be shown or looked up.
        foreach (var change in ChangeRowGrouper.SortForDisplay(diff.Changes).Where(c => !c.IsAggregated))
        {
            var baseId = BaseId(change);
            duplicateCount.TryGetValue(baseId, out var seen);
            duplicateCount[baseId] = seen + 1;
            // The first occurrence keeps the bare id and later ones get "#2", "#3" and so on; for
            // example, three records sharing "doc|abc" become "doc|abc", "doc|abc#2" and
            // "doc|abc#3". Suffixes depend on display order, so that order must stay stable
            // between calls.
            var id = seen == 0 ? baseId : $"{baseId}#{seen + 1}";
            rows.Add(new ChangeRow(id, change, replacedLinkDocumentKeys.Contains(change.DocumentKey)));
        }

        return rows;
    }

    /// <summary>
    /// Resolves ids (deduplicated in order) against the displayed rows; ids that match no row are returned
    /// in <paramref name="unknownIds"/>.
    /// </summary>
    public static IReadOnlyList<ChangeRow> Find(PendingDiff? diff, IEnumerable<string> changeIds, out IReadOnlyList<string> unknownIds)
    {
        // Ids built by Rows are unique, so this dictionary cannot hit a duplicate key.
        var rowsById = Rows(diff).ToDictionary(r => r.ChangeId, StringComparer.Ordinal);

        var found = new List<ChangeRow>();
        var unknown = new List<string>();
        // Repeated ids are resolved once, and the output keeps the order in which ids were first
        // given.
        foreach (var id in changeIds.Distinct(StringComparer.Ordinal))
        {
            if (rowsById.TryGetValue(id, out var row))
                found.Add(row);
            else
                unknown.Add(id);
        }

        unknownIds = unknown;
        return found;
    }

    /// <summary>Filters and pages a diff's display order; totals are computed over the unpaged set.</summary>
    public static ChangeQueryResult Run(PendingDiff? diff, ChangeFilter filter, int offset, int limit)
    {
        var rows = Rows(diff);
        var filtered = rows.Where(r => filter.Matches(r.Record, r.InReplacedLink)).ToList();

        // A negative offset or limit is treated as zero, so a zero limit gives an empty page with
        // no error.
        var normalizedOffset = Math.Max(0, offset);
        var page = filtered.Skip(normalizedOffset).Take(Math.Max(0, limit)).ToList();
        var nextOffset = normalizedOffset + page.Count;

        // Per-type counts cover the whole diff, whatever the filter, so they stay the same from
        // page to page.
        var (counted, added, modified, deleted, _) = ChangeSummaryBuilder.CountChanges(diff?.Changes ?? Array.Empty<ChangeRecord>());

        return new ChangeQueryResult(
            page,
            MatchedTotal: rows.Count,
            FilteredTotal: filtered.Count,
            NextOffset: nextOffset < filtered.Count ? nextOffset : null,
            Counts: new ChangeCounts(counted, added, modified, deleted));
    }

    private static string BaseId(ChangeRecord record)
    {
        // Falls back to the element id when no UniqueId exists, printed with the invariant culture
        // so the id text does not depend on locale.
        var element = string.IsNullOrEmpty(record.UniqueId)
            ? "e" + record.ElementId.ToString(System.Globalization.CultureInfo.InvariantCulture)
            : record.UniqueId;
        // The document key is part of the id, so the same element in different documents gets
        // different ids.
        return record.DocumentKey + "|" + element;
    }
}
