using System;
using System.Collections.Generic;
using System.Linq;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// A read of the journal: events after a number or a time, of some kinds, and
    /// whether to empty the journal afterwards.
    /// </summary>
    internal sealed record EventQuery(
        long? AfterNumber,
        DateTimeOffset? AfterTime,
        IReadOnlyCollection<string>? Kinds,
        bool Clear);

    /// <summary>
    /// The answer to an <see cref="EventQuery"/>. <see cref="Cleared"/> is how many
    /// records the call emptied. It is present and zero when the call asked to clear but
    /// the journal was already empty.
    /// </summary>
    internal sealed class EventPage
    {
        public EventPage(
            IReadOnlyList<EventRecord> events, long lastNumber, int total, int capacity, long dropped, int? cleared)
        {
            Events = events;
            LastNumber = lastNumber;
            Total = total;
            Capacity = capacity;
            Dropped = dropped;
            Cleared = cleared;
        }

        public IReadOnlyList<EventRecord> Events { get; }

        public long LastNumber { get; }

        public int Total { get; }

        public int Capacity { get; }

        public long Dropped { get; }

        public int? Cleared { get; }
    }

    /// <summary>
    /// The journal of Revit events the server kept. Its numbers never repeat and never
    /// skip, even after the oldest events were taken off. One lock guards the lot, so the
    /// thread recording an event and whatever thread reads the journal agree on what is
    /// in it.
    /// </summary>
    internal sealed class EventRing
    {
        public const int DefaultCapacity = 500;

        /// <summary>
        /// An injected clock lets tests fix the time stamps.
        /// </summary>
        private readonly Func<DateTimeOffset> _clock;
        private readonly EventRecord[] _items;
        private int _start;
        private int _count;
        /// <summary>
        /// _last is never reset by a clear, so numbers keep rising across clears.
        /// </summary>
        private long _last;
        private long _dropped;
        private long _generation;
        private readonly object _lock = new object();

        public EventRing(Func<DateTimeOffset> clock, int capacity = DefaultCapacity)
        {
            if (capacity < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity), "The journal must keep at least one record.");
            }

            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            _items = new EventRecord[capacity];
        }

        public int Capacity => _items.Length;

        /// <summary>
        /// Moves on each time a read clears the journal.
        /// </summary>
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

        /// <summary>
        /// Records <paramref name="kind"/> with <paramref name="text"/> cleaned by
        /// <see cref="EventText.Clean"/>, numbered and stamped with the clock. When the
        /// journal is full, the oldest record is dropped. The new record is returned.
        /// </summary>
        public EventRecord Add(string kind, string text)
        {
            // Cleaning and the clock call happen outside the lock to keep it short; two adders may
            // therefore get numbers in a different order from their times.
            string cleaned = EventText.Clean(text);
            DateTimeOffset now = _clock();
            lock (_lock)
            {
                // Numbers start at 1, so since 0 reads everything kept.
                var record = new EventRecord(++_last, now, kind, cleaned);
                if (_count == _items.Length)
                {
                    // When full, _start points at the oldest slot; the new record overwrites it
                    // and _start moves on one.
                    _items[_start] = record;
                    _start = (_start + 1) % _items.Length;
                    _dropped++;
                }
                else
                {
                    // Example with capacity 5, _start 3 and _count 1: the next record goes to slot
                    // 4.
                    _items[(_start + _count) % _items.Length] = record;
                    _count++;
                }

                return record;
            }
        }

        /// <summary>
        /// The matching records, oldest first, with the journal's state from before any
        /// clear, all taken under one lock. With <see cref="EventQuery.Clear"/> the
        /// journal is then emptied and its generation moves on.
        /// </summary>
        public EventPage Read(EventQuery query)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            lock (_lock)
            {
                var matched = new List<EventRecord>();
                for (int i = 0; i < _count; i++)
                {
                    EventRecord record = _items[(_start + i) % _items.Length];
                    // Since number and since time both apply when set; the argument parser only
                    // ever sets one of them.
                    if ((query.AfterNumber is long after && record.Number <= after)
                        || (query.AfterTime is DateTimeOffset time && record.Time <= time)
                        || (query.Kinds != null && !query.Kinds.Contains(record.Kind)))
                    {
                        continue;
                    }

                    matched.Add(record);
                }

                // Total and the matches are taken before the clear, so the answer describes the
                // journal as it was read.
                int kept = _count;
                int? cleared = null;
                if (query.Clear)
                {
                    cleared = _count;
                    // The array is wiped so cleared records are not kept referenced. _last and
                    // _dropped are left untouched.
                    Array.Clear(_items, 0, _items.Length);
                    _start = 0;
                    _count = 0;
                    // ExceptionLog compares this generation to learn that its counts should be
                    // forgotten.
                    _generation++;
                }

                return new EventPage(matched, _last, kept, _items.Length, _dropped, cleared);
            }
        }
    }
}
