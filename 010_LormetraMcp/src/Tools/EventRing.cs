namespace Lormetra.Mcp.Tools;

/// <summary>
/// The Revit events a development build of the server remembers, so the model can look at what
/// happened in the project instead of waiting for a person to read it out.
/// </summary>
/// <remarks>
/// In memory and in this session: a restart empties it. The counter does not go back, so a record
/// number names a moment once and for all.
/// </remarks>
internal sealed class EventRing
{
    public const int DefaultCapacity = 500;

    private readonly Func<DateTimeOffset> _clock;
    private readonly EventRecord?[] _items;
    private readonly object _lock = new();

    private int _start;
    private int _count;
    private long _last;
    private long _dropped;
    private long _generation;

    public EventRing(Func<DateTimeOffset> clock, int capacity = DefaultCapacity)
    {
        if (capacity < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(capacity), "The journal must keep at least one record.");
        }

        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _items = new EventRecord?[capacity];
    }

    public int Capacity => _items.Length;

    /// <summary>Grows by one with every clear.</summary>
    public long Generation
    {
        get
        {
            lock (_lock)
            {
                return _generation;
            }
        }
    }

    public EventRecord Add(string kind, string? text)
    {
        // The message is cleaned before the lock and outside it.
        var cleaned = EventText.Clean(text);
        // Time is read before the lock, so with concurrent adds a higher number may carry an
        // earlier time.
        var time = _clock();
        lock (_lock)
        {
            // Numbers start at 1 and never repeat, even across clears and drops.
            var numbered = new EventRecord(++_last, time, kind, cleaned);
            if (_count == _items.Length)
            {
                // Full: the oldest slot is overwritten and the start moves on, so order stays
                // oldest first.
                _items[_start] = numbered;
                _start = (_start + 1) % _items.Length;
                _dropped++;
            }
            else
            {
                _items[(_start + _count) % _items.Length] = numbered;
                _count++;
            }

            return numbered;
        }
    }

    /// <summary>
    /// The records after the cursor, in order, and the cursor for the next reading. With
    /// <see cref="EventQuery.Clear"/> the journal is empty when this returns.
    /// </summary>
    public EventPage Read(EventQuery query)
    {
        if (query is null)
        {
            throw new ArgumentNullException(nameof(query));
        }

        lock (_lock)
        {
            var found = new List<EventRecord>();
            for (var i = 0; i < _count; i++)
            {
                var record = _items[(_start + i) % _items.Length]!;
                // Number and time filters both apply if both are set, though parsing only ever
                // sets one.
                if (query.AfterNumber is { } number && record.Number <= number)
                {
                    continue;
                }

                if (query.AfterTime is { } after && record.Time <= after)
                {
                    continue;
                }

                if (query.Kinds is { } kinds && !kinds.Contains(record.Kind))
                {
                    continue;
                }

                found.Add(record);
            }

            // Taken before the clear, so the page reports what the journal held at the read.
            var total = _count;
            int? cleared = null;
            if (query.Clear)
            {
                cleared = _count;
                // The found records were copied to the list first, so they survive the clear.
                Array.Clear(_items, 0, _items.Length);
                _start = 0;
                _count = 0;
                _generation++;
            }

            // Dropped and the last number are not reset by a clear.
            return new EventPage(found, _last, total, _items.Length, _dropped, cleared);
        }
    }
}
