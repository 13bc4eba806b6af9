using System;
using System.Collections.Generic;
using System.Linq;
using Resources;

namespace App.Segments
{
    /// <summary>
    /// Queues work items, coalescing duplicates and rejecting items once the queue is full.
    /// </summary>
    public sealed class RefreshQueue
    {
        /// <summary>
        /// Default queue capacity used when no explicit size is provided.
        /// </summary>
        public const int DefaultMaxQueueSize = 50;

        private readonly int _maxSize;
        private readonly Action<string> _onRejected;
        private readonly object _sync = new object();
        private readonly Queue<WorkItem> _items = new Queue<WorkItem>();
        private bool _executionScheduled;
        private static readonly IReadOnlyDictionary<string, bool> EmptyRefreshFlags =
            new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, bool> _catalogRefreshByDocument = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, bool> _scheduleRefreshByDocument = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Initializes a new queue with an optional maximum size and rejection callback.
        /// </summary>
        public RefreshQueue(int maxQueueSize = DefaultMaxQueueSize, Action<string> onRejected = null)
        {
            // The queue must hold at least one item.
            if (maxQueueSize < 1)
            {
                throw new ArgumentOutOfRangeException(StringTable.StringAt461());
            }

            _maxSize = maxQueueSize;
            _onRejected = onRejected;
        }

        /// <summary>
        /// Gets the count of currently queued requests.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_sync)
                {
                    return _items.Count;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether any requests are queued.
        /// </summary>
        public bool HasPending => Count > 0;

        /// <summary>
        /// Enqueues an item, replacing queued items with the same document and version, and applies the queue cap.
        /// </summary>
        public EnqueueResult Enqueue(
            WorkItem item,
            bool requireCatalogRefresh = false,
            bool requireScheduleRefresh = false)
        {
            if (item == null)
            {
                throw new ArgumentNullException(StringTable.CachedText175());
            }

            lock (_sync)
            {
                // Flags are recorded before the cap check, so a rejected request still marks its
                // document for refresh in the next drained batch.
                if (requireCatalogRefresh)
                {
                    _catalogRefreshByDocument[item.DocumentId] = true;
                }

                if (requireScheduleRefresh)
                {
                    _scheduleRefreshByDocument[item.DocumentId] = true;
                }

                // DocumentId is compared case-sensitively here, while the refresh-flag
                // dictionaries ignore case.
                var hasSameDocument = _items.Any(existing =>
                    existing.DocumentId == item.DocumentId &&
                    existing.Version == item.Version);

                if (hasSameDocument)
                {
                    // Every queued item with the same DocumentId and Version is dropped. The new
                    // item then goes to the back, so a coalesced request loses its earlier
                    // position.
                    var retainedItems = _items.Where(existing =>
                        existing.DocumentId != item.DocumentId ||
                        existing.Version != item.Version)
                        .ToList();

                    // The queue is rebuilt from the retained list so the surviving items keep
                    // their relative order.
                    _items.Clear();

                    foreach (var retained in retainedItems)
                    {
                        _items.Enqueue(retained);
                    }

                    if (_items.Count >= this._maxSize)
                    {
                        this._onRejected?.Invoke(
                            string.Format(StringTable.StringAt462(), this._maxSize, item.Version));
                        return EnqueueResult.RejectedQueueFull;
                    }

                    _items.Enqueue(item);
                    return EnqueueResult.Coalesced;
                }

                // The cap counts queued items, so with a maximum of 50 and 50 items queued, the
                // 51st distinct request is rejected.
                if (_items.Count >= this._maxSize)
                {
                    this._onRejected?.Invoke(
                        string.Format(StringTable.StringAt462(), this._maxSize, item.Version));
                    return EnqueueResult.RejectedQueueFull;
                }

                _items.Enqueue(item);
                return EnqueueResult.Enqueued;
            }
        }

        /// <summary>
        /// Pulls the entire queue into a snapshot; returns false if the queue is empty.
        /// </summary>
        public bool Drain(
            out IReadOnlyList<WorkItem> pulled,
            out IReadOnlyDictionary<string, bool> catalogRefreshByDocument,
            out IReadOnlyDictionary<string, bool> scheduleRefreshByDocument)
        {
            lock (_sync)
            {
                // An empty drain leaves the refresh flags in place for a later batch.
                if (_items.Count == 0)
                {
                    pulled = Array.Empty<WorkItem>();
                    // The same static empty dictionary is handed to every caller of an empty
                    // drain.
                    catalogRefreshByDocument = EmptyRefreshFlags;
                    scheduleRefreshByDocument = EmptyRefreshFlags;
                    return false;
                }

                var builder = new List<WorkItem>();

                // Items are dequeued in FIFO order, so the batch matches arrival order after any
                // coalescing.
                while (_items.Count > 0)
                {
                    builder.Add(_items.Dequeue());
                }

                pulled = builder;
                // The flags are copied and then cleared under the lock, so the returned batch is
                // unaffected by later enqueues. Flags only ever come from Enqueue calls made
                // before this drain.
                catalogRefreshByDocument = new Dictionary<string, bool>(
                    _catalogRefreshByDocument,
                    StringComparer.OrdinalIgnoreCase);
                scheduleRefreshByDocument = new Dictionary<string, bool>(
                    _scheduleRefreshByDocument,
                    StringComparer.OrdinalIgnoreCase);
                _catalogRefreshByDocument.Clear();
                _scheduleRefreshByDocument.Clear();
                return true;
            }
        }

        /// <summary>
        /// Returns whether the document requested a catalog refresh for the pulled batch.
        /// </summary>
        public bool IsCatalogRefresh(string documentKey, IReadOnlyDictionary<string, bool> refreshFlags)
        {
            // A document missing from the flags counts as no refresh.
            return refreshFlags.TryGetValue(documentKey, out var shouldRefresh) && shouldRefresh;
        }

        /// <summary>
        /// Returns whether the document requested a schedule refresh for the pulled batch.
        /// </summary>
        public bool IsScheduleRefresh(string documentKey, IReadOnlyDictionary<string, bool> refreshFlags)
        {
            return refreshFlags.TryGetValue(documentKey, out var shouldRefresh) && shouldRefresh;
        }

        /// <summary>
        /// Tries to mark execution as scheduled; false means an execution is already scheduled.
        /// </summary>
        public bool TryScheduleExecution()
        {
            lock (_sync)
            {
                // The flag stays set until MarkExecutionComplete runs. Until then every further
                // call returns false, whatever the queue holds.
                if (_executionScheduled)
                {
                    return false;
                }

                _executionScheduled = true;
                return true;
            }
        }

        /// <summary>
        /// Clears the scheduling flag.
        /// </summary>
        public void MarkExecutionComplete()
        {
            lock (_sync)
            {
                _executionScheduled = false;
            }
        }
    }
}
