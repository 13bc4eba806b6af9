/*
 * Filters, sorts and pages segment type catalog rows and segment instance rows for list queries.
 * Each public method turns blank filter arguments into "no filter", keeps rows that pass every
 * active filter, sorts them into a fixed order and passes the full sorted list to Paginate.
 * Paginate cuts one page from that list and reports the total before paging, so callers can ask
 * for later pages with a higher offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lormetra.Segments.Core.AgentApi;

/// <summary>
/// Shared filter/paginate logic.
/// </summary>
public static class SegmentListQuery
{
    /// <summary>
    /// Used when a caller passes zero or a negative limit.
    /// </summary>
    public const int DefaultLimit = 100;
    /// <summary>
    /// Upper bound on page size; larger requests are cut down to this.
    /// </summary>
    public const int MaxLimit = 500;

    public static PagedResult<SegmentTypeCatalogItem> FilterTypes(
        IReadOnlyList<SegmentTypeCatalogItem> items,
        string? text = null,
        string? scheduleGroup = null,
        int offset = 0,
        int limit = DefaultLimit)
    {
        if (items == null) throw new ArgumentNullException(nameof(items));
        var normalizedText = Normalize(text);
        var normalizedGroup = Normalize(scheduleGroup);
        // Ties on Mark, compared without regard to case, are broken by TypeId, so rows come back
        // in the same order on every call and offsets stay consistent between pages.
        var ordered = items
            .Where(row => Matches(row.ScheduleGroup, normalizedGroup))
            .Where(row => MatchesAnyText(row.Mark, row.Description, normalizedText))
            .OrderBy(row => row.Mark, StringComparer.OrdinalIgnoreCase)
            .ThenBy(row => row.TypeId)
            .ToList();
        return Paginate(ordered, offset, limit);
    }

    public static PagedResult<SegmentInstanceQueryItem> FilterSegments(
        IReadOnlyList<SegmentInstanceQueryItem> items,
        IReadOnlyList<string>? marks = null,
        IReadOnlyList<Guid>? typeIds = null,
        string? scheduleGroup = null,
        bool? includedInSchedule = null,
        string? text = null,
        int offset = 0,
        int limit = DefaultLimit)
    {
        if (items == null) throw new ArgumentNullException(nameof(items));
        var markSet = MarkSet(marks);
        // An empty or null id list means no type filter, not "match nothing".
        var typeSet = typeIds != null && typeIds.Count > 0
            ? new HashSet<Guid>(typeIds)
            : null;
        var normalizedGroup = Normalize(scheduleGroup);
        var normalizedText = Normalize(text);
        // Each filter is skipped when its argument is null, so a call with no filters returns
        // every row, sorted by Mark, then PlateElementId, then SegmentId.
        var ordered = items
            .Where(row => markSet == null || markSet.Contains(row.Mark))
            .Where(row => typeSet == null || typeSet.Contains(row.TypeId))
            .Where(row => Matches(row.ScheduleGroup, normalizedGroup))
            .Where(row => !includedInSchedule.HasValue || row.IncludedInSchedule == includedInSchedule.Value)
            .Where(row => MatchesAnyText(row.Mark, row.Description, normalizedText))
            .OrderBy(row => row.Mark, StringComparer.OrdinalIgnoreCase)
            .ThenBy(row => row.PlateElementId)
            .ThenBy(row => row.SegmentId)
            .ToList();
        return Paginate(ordered, offset, limit);
    }

    /// <summary>
    /// A negative offset becomes 0. An offset past the end gives an empty page that is not
    /// truncated.
    /// </summary>
    private static PagedResult<T> Paginate<T>(List<T> ordered, int offset, int limit)
    {
        var safeOffset = Math.Max(0, offset);
        var effectiveLimit = ClampLimit(limit);
        var items = ordered
            .Skip(safeOffset)
            .Take(effectiveLimit)
            .ToList();
        // True when rows remain after this page. For example, 250 rows with offset 0 and limit 100
        // gives 100 items and Truncated true; offset 200 gives 50 items and Truncated false.
        var truncated = safeOffset + items.Count < ordered.Count;
        return new PagedResult<T>(
            ordered.Count,
            safeOffset,
            effectiveLimit,
            truncated,
            items);
    }

    private static int ClampLimit(int limit)
    {
        // For example, 0 becomes 100, 900 becomes 500 and 250 stays 250.
        if (limit <= 0) return DefaultLimit;
        return Math.Min(limit, MaxLimit);
    }

    private static HashSet<string>? MarkSet(IReadOnlyList<string>? marks)
    {
        if (marks == null || marks.Count == 0) return null;
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var m in marks)
        {
            if (string.IsNullOrWhiteSpace(m)) continue;
            set.Add(m.Trim());
        }
        // If every mark was blank, the mark filter is dropped rather than matching nothing.
        return set.Count == 0 ? null : set;
    }

    private static string? Normalize(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value!.Trim();

    private static bool Matches(string? rowGroup, string? filterGroup) =>
        filterGroup == null || string.Equals(rowGroup, filterGroup, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Matches a case-insensitive substring of the mark or, if present, the description.
    /// </summary>
    private static bool MatchesAnyText(string mark, string? description, string? text)
    {
        if (text == null) return true;
        if (mark.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0) return true;
        return description != null
            && description.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
