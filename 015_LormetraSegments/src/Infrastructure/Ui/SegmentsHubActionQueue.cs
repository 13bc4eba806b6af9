/*
 * Keeps Segments Hub commands in arrival order under one lock, up to a maximum size, with the same
 * single-runner scheduling flag as the selection transform queue. A RefreshCatalog request is
 * reported as Coalesced and not queued when a refresh for the same document key is already
 * waiting, so repeated refreshes collapse into one queued entry.
 */
namespace Lormetra.Segments.Infrastructure.Ui;

/// <summary>
/// One record carries the data for every action kind; fields that are not set stay null or 0.
/// </summary>
public readonly record struct SegmentsHubActionItem(
    SegmentsHubActionKind Kind,
    string? DocumentKey = null,
    Guid? DeleteDefinitionId = null,
    string? DeleteMark = null,
    int DeletedCount = 0,
    string? ExportFilePath = null);

/// <summary>FIFO-очередь команд Segments Hub.</summary>
public sealed class SegmentsHubActionQueue
{
    public const int DefaultMaxQueueSize = 20;

    private readonly object _sync = new();
    private readonly Queue<SegmentsHubActionItem> _items = new();
    private readonly int _maxSize;
    private readonly Action<string>? _onRejected;
    private bool _executionScheduled;

    public SegmentsHubActionQueue(int maxSize = DefaultMaxQueueSize, Action<string>? onRejected = null)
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

    public SegmentsHubActionEnqueueResult Enqueue(SegmentsHubActionItem item)
    {
        if (item.Kind == SegmentsHubActionKind.None)
            throw new ArgumentException("Action kind must not be None.", nameof(item));

        lock (_sync)
        {
            // Coalescing is checked before the size limit, so a duplicate refresh is reported as
            // Coalesced even when the queue is full. Keys are compared ordinally ignoring case,
            // and two null keys count as equal; for example, a queued "Doc" and a new "doc"
            // coalesce.
            if (item.Kind == SegmentsHubActionKind.RefreshCatalog &&
                _items.Any(existing =>
                    existing.Kind == SegmentsHubActionKind.RefreshCatalog &&
                    string.Equals(existing.DocumentKey, item.DocumentKey, StringComparison.OrdinalIgnoreCase)))
            {
                return SegmentsHubActionEnqueueResult.Coalesced;
            }

            // The default capacity is 20; at that count any new item that is not coalesced is
            // rejected and reported through the optional callback.
            if (_items.Count >= _maxSize)
            {
                _onRejected?.Invoke(
                    $"Hub action queue full ({_maxSize}); rejected {item.Kind}.");
                return SegmentsHubActionEnqueueResult.RejectedQueueFull;
            }

            _items.Enqueue(item);
            return SegmentsHubActionEnqueueResult.Enqueued;
        }
    }

    public bool TryDequeue(out SegmentsHubActionItem item)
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
