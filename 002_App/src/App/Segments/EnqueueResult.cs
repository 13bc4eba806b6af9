namespace App.Segments;

/// <summary>
///     The outcome of putting an item of work on a queue
/// </summary>
public enum EnqueueResult {
    /// <summary>
    /// Zero is the default, so an uninitialised result reads as Enqueued.
    /// </summary>
    Enqueued = 0,
    Coalesced = 1,
    RejectedQueueFull = 2
}
