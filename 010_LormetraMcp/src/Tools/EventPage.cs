namespace Lormetra.Mcp.Tools;

/// <summary>What <see cref="EventRing.Read"/> returns.</summary>
internal sealed class EventPage
{
    public EventPage(
        IReadOnlyList<EventRecord> events, long lastNumber, int total, int capacity, long dropped,
        int? cleared)
    {
        Events = events;
        LastNumber = lastNumber;
        Total = total;
        Capacity = capacity;
        Dropped = dropped;
        Cleared = cleared;
    }

    public IReadOnlyList<EventRecord> Events { get; }

    /// <summary>The number of the last record ever made, or 0 for none.</summary>
    public long LastNumber { get; }

    /// <summary>The records in the journal when the read happened, before the filters.</summary>
    public int Total { get; }

    public int Capacity { get; }

    /// <summary>How many records older than what is in the journal have been dropped.</summary>
    public long Dropped { get; }

    /// <summary>The number of records a clear removed, or null when nothing was cleared.</summary>
    public int? Cleared { get; }
}
