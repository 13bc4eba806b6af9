namespace Lormetra.Mcp.Tools;

/// <summary>Keeps the most recently written values, up to a capacity, under string labels.</summary>
/// <remarks>
/// Labels past the capacity are evicted, oldest write first, and <see cref="Put"/> reports them so the
/// caller can let them go too.
/// Writing again under an existing label keeps only the new value — labels identify one value.
/// </remarks>
internal sealed class BaselineStore<T> where T : class
{
    private readonly int _capacity;
    private readonly object _lock = new();
    private readonly List<KeyValuePair<string, T>> _items = [];

    public BaselineStore(int capacity)
    {
        if (capacity < 1) throw new ArgumentOutOfRangeException(nameof(capacity), "A store holds at least one value.");
        _capacity = capacity;
    }

    public int Count
    {
        get { lock (_lock) return _items.Count; }
    }

    public IReadOnlyList<string> Labels
    {
        get { lock (_lock) return _items.Select(i => i.Key).ToArray(); }
    }

    /// <summary>Stores a value under the label and returns the values evicted to make room.</summary>
    public IReadOnlyList<T> Put(string label, T value)
    {
        lock (_lock)
        {
            var evicted = new List<T>();
            // Labels compare with the string == operator, which is ordinal and case-sensitive, so
            // "Plan" and "plan" are two separate entries.
            var existing = _items.FindIndex(i => i.Key == label);
            if (existing >= 0)
            {
                // The replaced value is handed back as evicted, so the caller releases it as well;
                // a re-write also moves the label to the newest position.
                evicted.Add(_items[existing].Value);
                _items.RemoveAt(existing);
            }

            // Removing the old entry first means a re-write at capacity evicts nothing else. A
            // loop rather than one removal keeps the list within capacity; in a store of 3 holding
            // A, B, C, putting D evicts A only.
            while (_items.Count >= _capacity)
            {
                evicted.Add(_items[0].Value);
                _items.RemoveAt(0);
            }

            // Appending keeps the list ordered oldest write first, which the eviction at index 0
            // relies on.
            _items.Add(new KeyValuePair<string, T>(label, value));
            return evicted;
        }
    }

    /// <summary>Returns the value under the label, or <c>null</c> when there is none. The order of writes is left as it is.</summary>
    public T? Peek(string label)
    {
        lock (_lock)
        {
            var index = _items.FindIndex(i => i.Key == label);
            return index >= 0 ? _items[index].Value : null;
        }
    }

    /// <summary>
    /// Removes and returns the value under the label, or <c>null</c> when there is none.
    /// </summary>
    public T? Take(string label)
    {
        lock (_lock)
        {
            var index = _items.FindIndex(i => i.Key == label);
            if (index < 0) return null;
            var value = _items[index].Value;
            _items.RemoveAt(index);
            return value;
        }
    }

    /// <summary>Empties the store and returns what was held.</summary>
    public IReadOnlyList<T> Clear()
    {
        lock (_lock)
        {
            // The values are copied out before clearing so the caller can release every one of
            // them.
            var evicted = _items.Select(i => i.Value).ToArray();
            _items.Clear();
            return evicted;
        }
    }
}
