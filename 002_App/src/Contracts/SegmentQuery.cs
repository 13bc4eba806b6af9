/*
 * Filters, sorts and pages in-memory lists of segment type rows and segment items. Each public
 * query trims its filter arguments, treats null, empty or whitespace filters as absent, and
 * applies the remaining filters together, comparing text case-insensitively. It then sorts with
 * ties broken by id and hands the whole sorted list to ToPage. ToPage clamps offset and limit and
 * reports the total count and whether more rows follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resources;

namespace Contracts;

public static class SegmentQuery
{
    /// <summary>
    /// A limit of zero or below falls back to DefaultLimit; anything above MaxLimit is cut to
    /// MaxLimit.
    /// </summary>
    public const int DefaultLimit = 100;
    public const int MaxLimit = 500;

    public static PagedResult<SegmentTypeRow> QueryPage(
        IReadOnlyList<SegmentTypeRow> records,
        string? text = null,
        string? scheduleGroup = null,
        int offset = 0,
        int limit = DefaultLimit)
    {
        // A null list throws; an empty list yields an empty page with a total of zero.
        if (records == null) throw new ArgumentNullException(StringTable.StringAt632());

        string? normalizedGroup = Normalize(scheduleGroup);
        string? normalizedText = Normalize(text);

        // Rows are matched on GetCaption for the group and on GetLabel or Details for text; the id
        // tie-breaker keeps the order repeatable across page requests on the same input when
        // labels are equal.
        var filtered = records
            .Where(r => GroupMatches(r.GetCaption(), normalizedGroup))
            .Where(r => TextMatches(r.GetLabel(), r.Details, normalizedText))
            .OrderBy(r => r.GetLabel(), StringComparer.OrdinalIgnoreCase)
            .ThenBy(r => r.GetId())
            .ToList();

        return ToPage(filtered, offset, limit);
    }

    public static PagedResult<SegmentItem> QuerySegmentPage(
        IReadOnlyList<SegmentItem> items,
        IReadOnlyList<string>? marks = null,
        IReadOnlyList<Guid>? typeIds = null,
        string? scheduleGroup = null,
        bool? includedInSchedule = null,
        string? text = null,
        int offset = 0,
        int limit = DefaultLimit)
    {
        if (items == null) throw new ArgumentNullException(StringTable.StringAt632());

        HashSet<string>? markSet = BuildSet(marks);
        // An empty type id list means no type filter, the same as null.
        HashSet<Guid>? typeSet = typeIds != null && typeIds.Count > 0 ? new HashSet<Guid>(typeIds) : null;
        string? normalizedGroup = Normalize(scheduleGroup);
        string? normalizedText = Normalize(text);

        // Sorted by mark, then sequence, then id, so items sharing a mark appear in sequence
        // order.
        var filtered = items
            .Where(s => markSet == null || markSet.Contains(s.GetMark()))
            .Where(s => typeSet == null || typeSet.Contains(s.GetTypeId()))
            .Where(s => GroupMatches(s.GetScheduleGroup(), normalizedGroup))
            .Where(s => !includedInSchedule.HasValue || s.GetIsIncludedInSchedule() == includedInSchedule.Value)
            .Where(s => TextMatches(s.GetMark(), s.Description, normalizedText))
            .OrderBy(s => s.GetMark(), StringComparer.OrdinalIgnoreCase)
            .ThenBy(s => s.GetSequence())
            .ThenBy(s => s.GetId())
            .ToList();

        return ToPage(filtered, offset, limit);
    }

    /// <summary>
    /// Example: 120 filtered items with offset 100 and limit 50 give a page of 20 and hasMore
    /// false, since 100 + 20 is not below 120; offset 0 with limit 100 gives 100 items and hasMore
    /// true. The result reports the clamped limit and the full filtered count.
    /// </summary>
    private static PagedResult<T> ToPage<T>(List<T> filtered, int offset, int limit)
    {
        int clampedOffset = Math.Max(0, offset);
        int clampedLimit = Clamp(limit);
        var page = filtered.Skip(clampedOffset).Take(clampedLimit).ToList();
        bool hasMore = clampedOffset + page.Count < filtered.Count;
        return new PagedResult<T>(filtered.Count, clampedOffset, clampedLimit, hasMore, page);
    }

    private static int Clamp(int requested)
    {
        // Example: 0 or -3 becomes 100, 250 stays 250, 1000 becomes 500.
        if (requested <= 0) return DefaultLimit;
        return Math.Min(requested, MaxLimit);
    }

    private static HashSet<string>? BuildSet(IReadOnlyList<string>? marks)
    {
        // Blank entries are dropped and the rest are trimmed; if nothing remains, null is
        // returned, so a list of only blank marks turns the mark filter off instead of matching
        // nothing. Item marks are looked up as stored, without trimming.
        if (marks == null || marks.Count == 0) return null;
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (string mark in marks)
        {
            if (!string.IsNullOrWhiteSpace(mark)) set.Add(mark.Trim());
        }
        return set.Count == 0 ? null : set;
    }

    /// <summary>
    /// Whitespace-only input becomes null, which every filter reads as no filter.
    /// </summary>
    private static string? Normalize(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// The stored value is compared untrimmed, and a null stored value never matches a filter that
    /// is set.
    /// </summary>
    private static bool GroupMatches(string? value, string? filterGroup) =>
        filterGroup == null || string.Equals(value, filterGroup, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Case-insensitive substring filter. When <paramref name="altMark"/> is
    /// provided, a record matches if EITHER <paramref name="mark"/> OR
    /// <paramref name="altMark"/> contains the query.
    /// </summary>
    private static bool TextMatches(string mark, string? altMark, string? text)
    {
        // A null query matches everything; a null mark is skipped, so only altMark is searched.
        if (text == null) return true;
        if (mark != null && mark.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0) return true;
        return altMark != null && altMark.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
