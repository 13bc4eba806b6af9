/*
 * Buffers deferred parameter-sync items up to a fixed capacity and keeps at most one pending item
 * per document key and element id, replacing earlier ones. Per-document catalog and schedule
 * refresh flags build up alongside the items. TryDrain hands out all items plus a snapshot of the
 * flags in one locked step, then resets them. A separate flag lets one caller claim execution
 * through TryScheduleExecution until CompleteExecution releases it, and all mutable state is
 * guarded by the single _sync lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lormetra.Segments.Core;

public sealed class SegmentParameterSyncQueue
{
    public const int DefaultMaxQueueSize = 50;

    private readonly object _sync = new();
    private readonly int _maxSize;
    private readonly Action<string>? _onRejected;
    private readonly Queue<SegmentParameterSyncItem> _items = new();
    /// <summary>
    /// Refresh flags match document keys case-insensitively, while item coalescing in Enqueue
    /// compares DocumentKey with ordinal, case-sensitive equality.
    /// </summary>
    private readonly Dictionary<string, bool> _catalogRefreshByDocument = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, bool> _scheduleRefreshByDocument = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Set by TryScheduleExecution and cleared only by CompleteExecution, so a caller that claims
    /// execution must call CompleteExecution afterwards or no later claim succeeds.
    /// </summary>
    private bool _executionScheduled;

    public SegmentParameterSyncQueue(
        int maxSize = DefaultMaxQueueSize,
        Action<string>? onRejected = null)
    {
        if (maxSize < 1)
            throw new ArgumentOutOfRangeException(nameof(maxSize));
        _maxSize = maxSize;
        _onRejected = onRejected;
    }

    public int Count
    {
        get
        {
            lock (_sync)
                return _items.Count;
        }
    }

    public bool HasPending => Count > 0;

    public SegmentParameterSyncEnqueueResult Enqueue(
        SegmentParameterSyncItem item,
        bool needsCatalogRefresh = false,
        bool needsScheduleRefresh = false)
    {
        if (item is null)
            throw new ArgumentNullException(nameof(item));

        lock (_sync)
        {
            // Flags are recorded before the capacity check, so they stay set even when this item
            // is rejected.
            if (needsCatalogRefresh)
                _catalogRefreshByDocument[item.DocumentKey] = true;
            if (needsScheduleRefresh)
                _scheduleRefreshByDocument[item.DocumentKey] = true;

            var existing = _items.Any(x =>
                x.DocumentKey == item.DocumentKey && x.ElementId == item.ElementId);
            // A matching element's entry is removed and the new item goes to the back, so the
            // fresh edit replaces the older one and moves to the end; items for elements 1, 2, 1
            // leave the queue holding the element 2 item, then the newer element 1 item.
            if (existing)
            {
                var filtered = _items
                    .Where(x => !(x.DocumentKey == item.DocumentKey && x.ElementId == item.ElementId))
                    .ToList();
                _items.Clear();
                foreach (var q in filtered)
                    _items.Enqueue(q);

                // Capacity is checked after removal, so in a full queue of 50 the matched entry
                // frees a slot: 49 remain and the new item fits.
                if (_items.Count >= _maxSize)
                {
                    _onRejected?.Invoke($"queue full ({_maxSize}) rejected element {item.ElementId}");
                    return SegmentParameterSyncEnqueueResult.RejectedQueueFull;
                }

                _items.Enqueue(item);
                return SegmentParameterSyncEnqueueResult.Coalesced;
            }

            if (_items.Count >= _maxSize)
            {
                _onRejected?.Invoke($"queue full ({_maxSize}) rejected element {item.ElementId}");
                return SegmentParameterSyncEnqueueResult.RejectedQueueFull;
            }

            _items.Enqueue(item);
            return SegmentParameterSyncEnqueueResult.Enqueued;
        }
    }

    public bool TryDrain(
        out IReadOnlyList<SegmentParameterSyncItem> items,
        out IReadOnlyDictionary<string, bool> catalogRefreshByDocument,
        out IReadOnlyDictionary<string, bool> scheduleRefreshByDocument)
    {
        lock (_sync)
        {
            if (_items.Count == 0)
            {
                items = Array.Empty<SegmentParameterSyncItem>();
                catalogRefreshByDocument = EmptyRefreshFlags;
                scheduleRefreshByDocument = EmptyRefreshFlags;
                return false;
            }

            var list = new List<SegmentParameterSyncItem>();
            while (_items.Count > 0)
                list.Add(_items.Dequeue());
            items = list;

            // Copies are taken before clearing, so the caller keeps this batch's flags while later
            // Enqueue calls start a new set.
            catalogRefreshByDocument = new Dictionary<string, bool>(
                _catalogRefreshByDocument, StringComparer.OrdinalIgnoreCase);
            scheduleRefreshByDocument = new Dictionary<string, bool>(
                _scheduleRefreshByDocument, StringComparer.OrdinalIgnoreCase);
            _catalogRefreshByDocument.Clear();
            _scheduleRefreshByDocument.Clear();
            return true;
        }
    }

    /// <summary>
    /// Reads only the snapshot passed in from TryDrain, not the queue's live flags; a missing key
    /// counts as false.
    /// </summary>
    public bool NeedsCatalogRefresh(
        string documentKey,
        IReadOnlyDictionary<string, bool> flags)
        => flags.TryGetValue(documentKey, out var v) && v;

    public bool NeedsScheduleRefresh(
        string documentKey,
        IReadOnlyDictionary<string, bool> flags)
        => flags.TryGetValue(documentKey, out var v) && v;

    public bool TryScheduleExecution()
    {
        lock (_sync)
        {
            if (_executionScheduled)
                return false;
            _executionScheduled = true;
            return true;
        }
    }

    public void CompleteExecution()
    {
        lock (_sync)
            _executionScheduled = false;
    }

    private static readonly IReadOnlyDictionary<string, bool> EmptyRefreshFlags =
        new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
}
