namespace Lormetra.WhatsChanged.Core.Models;

/// <summary>
/// A computed set of changes awaiting the user, identified by DiffHash.
/// </summary>
public sealed class PendingDiff
{
    public required string DiffHash { get; init; }
    public required DateTime CreatedAt { get; init; }
    public IReadOnlyList<ChangeRecord> Changes { get; init; } = Array.Empty<ChangeRecord>();
    public bool IsFirstRun { get; init; }
    public int TotalCount => Changes.Count;
    /// <summary>
    /// Prefers the first aggregated change's document name, then the first change's, and is null
    /// when there are no changes.
    /// </summary>
    public string? PrimaryDocumentName => Changes.FirstOrDefault(c => c.IsAggregated)?.DocumentName
        ?? Changes.FirstOrDefault()?.DocumentName;

    /// <summary>
    /// True when the changes were computed from a partial scan.
    /// </summary>
    public bool IsPartialScan { get; init; }

    /// <summary>
    /// Returns a copy of this diff stamped with the partial-scan flag.
    /// </summary>
    public PendingDiff WithPartialScan(bool isPartialScan) => new()
    {
        DiffHash = DiffHash,
        CreatedAt = CreatedAt,
        IsFirstRun = IsFirstRun,
        IsPartialScan = isPartialScan,
        Changes = Changes
    };
}

/// <summary>
/// Describes one scan to run; the static Full instances are shared, so callers must not expect
/// distinct objects.
/// </summary>
public sealed class ScanRequest
{
    public bool ForceBaseline { get; init; }
    public ScanScope Scope { get; init; } = ScanScope.Full;
    public IReadOnlyList<long> LinkTypeIds { get; init; } = Array.Empty<long>();

    /// <summary>
    /// When true, the notification balloon is suppressed for this scan even if the
    /// resulting diff contains changes.
    /// </summary>
    public bool SuppressNotification { get; init; }

    public static ScanRequest Full { get; } = new();
    public static ScanRequest FullWithoutNotification { get; } = new() { SuppressNotification = true };

    /// <summary>
    /// Keeps the caller's list as given; Merge later builds a new de-duplicated list rather than
    /// altering it.
    /// </summary>
    public static ScanRequest ForLinkReload(IReadOnlyList<long> linkTypeIds) =>
        new() { Scope = ScanScope.LinksOnly, LinkTypeIds = linkTypeIds };

    /// <summary>
    /// Coalesces two pending scan requests into one. A <see cref="ScanScope.Full"/>
    /// scan dominates <see cref="ScanScope.LinksOnly"/>; two LinksOnly requests merge
    /// their type-id sets.
    /// </summary>
    public static ScanRequest Merge(ScanRequest existing, ScanRequest incoming)
    {
        // A Full result drops all link ids, since the whole model is scanned anyway.
        if (existing.Scope == ScanScope.Full || incoming.Scope == ScanScope.Full)
            return MergeFull(existing, incoming);

        // Order is kept with duplicates removed, e.g. [3, 5] and [5, 7] give [3, 5, 7].
        var linkIds = existing.LinkTypeIds
            .Concat(incoming.LinkTypeIds)
            .Distinct()
            .ToList();
        // Flags are OR-ed, so one request asking for a forced baseline or silence carries that
        // into the merged scan.
        return new ScanRequest
        {
            Scope = ScanScope.LinksOnly,
            LinkTypeIds = linkIds,
            ForceBaseline = existing.ForceBaseline || incoming.ForceBaseline,
            SuppressNotification = existing.SuppressNotification || incoming.SuppressNotification
        };
    }

    private static ScanRequest MergeFull(ScanRequest existing, ScanRequest incoming) => new()
    {
        Scope = ScanScope.Full,
        ForceBaseline = existing.ForceBaseline || incoming.ForceBaseline,
        SuppressNotification = existing.SuppressNotification || incoming.SuppressNotification
    };
}
