/*
 * Keeps pending segment-selection transforms in arrival order behind one lock, up to a maximum
 * size, and hands them out one at a time. TryScheduleExecution and CompleteExecution manage a
 * separate flag that lets only one caller at a time be told to start draining. The flag stays set
 * until CompleteExecution is called.
 */
namespace Lormetra.Segments.Infrastructure.Ui;

public readonly record struct SegmentSelectionTransformItem(
    SegmentSelectionTransformKind Kind,
    IReadOnlyList<Guid> SegmentIds);

/// <summary>FIFO-очередь transform selection.</summary>
public sealed class SegmentSelectionTransformQueue
{
    public const int DefaultMaxQueueSize = 10;

    private readonly object _sync = new();
    private readonly Queue<SegmentSelectionTransformItem> _items = new();
    private readonly int _maxSize;
    private readonly Action<string>? _onRejected;
    private bool _executionScheduled;

    public SegmentSelectionTransformQueue(int maxSize = DefaultMaxQueueSize, Action<string>? onRejected = null)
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

    public SegmentSelectionTransformEnqueueResult Enqueue(SegmentSelectionTransformItem item)
    {
        // Both checks run before the lock is taken; an invalid item throws and is not counted as
        // rejected.
        if (item.Kind == SegmentSelectionTransformKind.None)
            throw new ArgumentException("Transform kind must not be None.", nameof(item));

        if (item.SegmentIds is null || item.SegmentIds.Count == 0)
            throw new ArgumentException("Segment ids must not be empty.", nameof(item));

        lock (_sync)
        {
            // With the default size of 10, an item that arrives while 10 are pending is rejected:
            // the callback gets a message and the item is dropped, not queued.
            if (_items.Count >= _maxSize)
            {
                _onRejected?.Invoke(
                    $"Selection transform queue full ({_maxSize}); rejected {item.Kind}.");
                return SegmentSelectionTransformEnqueueResult.RejectedQueueFull;
            }

            _items.Enqueue(item);
            return SegmentSelectionTransformEnqueueResult.Enqueued;
        }
    }

    public bool TryDequeue(out SegmentSelectionTransformItem item)
    {
        lock (_sync)
        {
            if (_items.Count == 0)
            {
                item = default;
                return false;
            }

            item = _items.Dequeue();
            return true;
        }
    }

    /// <summary>
    /// Returns true only to the first caller after the flag was cleared; later callers get false
    /// until CompleteExecution, whether or not items are queued.
    /// </summary>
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
        {
            _executionScheduled = false;
        }
    }
}
