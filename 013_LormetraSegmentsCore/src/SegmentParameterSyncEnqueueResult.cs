/*
 * Enumerates the results of enqueuing a parameter sync: queued, coalesced, or rejected because the
 * queue is full.
 */
namespace Lormetra.Segments.Core;

public enum SegmentParameterSyncEnqueueResult
{
    Enqueued,
    Coalesced,
    RejectedQueueFull
}
