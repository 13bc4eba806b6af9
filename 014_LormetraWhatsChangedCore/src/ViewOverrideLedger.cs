namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// Result of adding or removing one override layer for a view-element pair. Original is populated only when the
/// override has been fully removed and the element should return to its captured presentation.
/// </summary>
public readonly record struct OverrideResolution<T>(
    OverrideState State,
    ChangeDisplayKind Kind,
    T? Original) where T : class;

/// <summary>
/// Tracks session-only overrides by owning view and element id so an override on one view does not leak to another.
/// Original presentation is captured on first use and kept for a view-element while any layer is active.
/// </summary>
public sealed partial class ViewOverrideLedger<T> where T : class
{
    private readonly Dictionary<(string ViewKey, long ElementId), Entry> _entries = new();

    /// <summary>Opaque state captured for rollback when persistence of session state fails after an apply.</summary>
    public sealed class LedgerSnapshot
    {
        internal LedgerSnapshot(Dictionary<(string ViewKey, long ElementId), Entry> entries)
            => Entries = entries;

        internal Dictionary<(string ViewKey, long ElementId), Entry> Entries { get; }
    }

    public int Count => _entries.Count;

    public OverrideResolution<T> Add(
        string viewKey,
        long elementId,
        OverrideLayer layer,
        ChangeDisplayKind kind,
        Func<T> captureOriginal)
    {
        // Keying by view as well as element keeps an override on one view from touching the same
        // element elsewhere.
        var key = (viewKey, elementId);
        if (!_entries.TryGetValue(key, out var entry))
        {
            // The original is captured only when no entry exists yet, so later layers never
            // overwrite the first-captured presentation.
            entry = new Entry(captureOriginal());
            _entries[key] = entry;
        }

        // Re-adding the same layer overwrites its kind rather than stacking a second copy.
        switch (layer)
        {
            case OverrideLayer.Change:
                entry.ChangeKind = kind;
                break;
            case OverrideLayer.FocusDim:
                entry.Dimmed = true;
                break;
            case OverrideLayer.FocusTarget:
                entry.TargetKind = kind;
                break;
        }

        return Resolve(entry);
    }

    public OverrideResolution<T>? Remove(string viewKey, long elementId, OverrideLayer layer)
    {
        var key = (viewKey, elementId);
        // Removing a layer that is not active returns null, so callers can tell that nothing
        // changed.
        if (!_entries.TryGetValue(key, out var entry) || !entry.Has(layer))
            return null;

        switch (layer)
        {
            case OverrideLayer.Change:
                entry.ChangeKind = null;
                break;
            case OverrideLayer.FocusDim:
                entry.Dimmed = false;
                break;
            case OverrideLayer.FocusTarget:
                entry.TargetKind = null;
                break;
        }

        // The entry is dropped only when all three layers are clear; this hands back the captured
        // original for restoring.
        if (entry.ChangeKind is null && !entry.Dimmed && entry.TargetKind is null)
        {
            _entries.Remove(key);
            return new OverrideResolution<T>(OverrideState.Original, ChangeDisplayKind.Unknown, entry.Original);
        }

        return Resolve(entry);
    }

    public IReadOnlyList<(string ViewKey, long ElementId)> Elements(OverrideLayer layer)
        => _entries.Where(e => e.Value.Has(layer)).Select(e => e.Key).ToList();

    public void ForgetView(string viewKey)
    {
        // The keys are materialised first because removing while enumerating the dictionary would
        // throw.
        foreach (var key in _entries.Keys.Where(k => k.ViewKey == viewKey).ToList())
            _entries.Remove(key);
    }

    /// <summary>
    /// Entries are copied because they are mutable; without the copy, later Add or Remove calls
    /// would alter the rollback state.
    /// </summary>
    public LedgerSnapshot Snapshot()
        => new(_entries.ToDictionary(e => e.Key, e => e.Value.Copy()));

    public void Restore(LedgerSnapshot snapshot)
    {
        // Restore also copies, so the same snapshot can be restored more than once without sharing
        // entries with the live map.
        _entries.Clear();
        foreach (var entry in snapshot.Entries)
            _entries[entry.Key] = entry.Value.Copy();
    }

    internal sealed partial class Entry(T original)
    {
        public T Original { get; } = original;
        public ChangeDisplayKind? ChangeKind { get; set; }
        public bool Dimmed { get; set; }
        public ChangeDisplayKind? TargetKind { get; set; }

        public Entry Copy() => new(Original)
        {
            ChangeKind = ChangeKind,
            Dimmed = Dimmed,
            TargetKind = TargetKind,
        };
    }

    /// <summary>
    /// Precedence is FocusTarget, then FocusDim, then Change: a focus target hides dimming, and
    /// dimming hides the change tint.
    /// </summary>
    private static OverrideResolution<T> Resolve(Entry entry)
    {
        if (entry.TargetKind is { } target)
            return new OverrideResolution<T>(OverrideState.FocusTarget, target, null);

        if (entry.Dimmed)
            return new OverrideResolution<T>(OverrideState.FocusDim, ChangeDisplayKind.Unknown, null);

        if (entry.ChangeKind is { } change)
            return new OverrideResolution<T>(OverrideState.Change, change, null);

        return new OverrideResolution<T>(OverrideState.Original, ChangeDisplayKind.Unknown, entry.Original);
    }
}
