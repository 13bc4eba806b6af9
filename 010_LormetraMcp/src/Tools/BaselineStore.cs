using System.Collections.Generic;
using System.Linq;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// Small store for result sets, keyed by a caller-chosen label and bounded by count.
/// When the store is full the least recently stored entry is evicted so a new value always has room.
/// </summary>
internal sealed class BaselineStore<T> where T : class
{
    private readonly int _capacity;
    private readonly object _lock = new();
    private readonly List<KeyValuePair<string, T>> _items = new();

    public BaselineStore(int capacity)
    {
        if (capacity < 1)
        {
            throw new System.ArgumentOutOfRangeException(nameof(capacity), "A store holds at least one value.");
        }
        _capacity = capacity;
    }

    public int Count
    {
        get { lock (_lock) { return _items.Count; } }
    }

    public IReadOnlyList<string> Labels
    {
        get { lock (_lock) { return _items.Select(i => i.Key).ToArray(); } }
    }

    /// <summary>Stores the value, discarding any previous value with the same label. Returns the discarded ones.</summary>
    public IReadOnlyList<T> Put(string label, T value)
    {
        lock (_lock)
        {
            var removed = new List<T>();
            // Labels compare with ordinal string equality, so labels that differ only in case are
            // kept as separate entries.
            var existing = _items.FindIndex(i => i.Key == label);
            if (existing >= 0)
            {
                removed.Add(_items[existing].Value);
                _items.RemoveAt(existing);
            }
            // Eviction goes by insertion order: storing a label again moves it to the end, while
            // Peek does not.
            while (_items.Count >= _capacity)
            {
                removed.Add(_items[0].Value);
                _items.RemoveAt(0);
            }
            _items.Add(new KeyValuePair<string, T>(label, value));
            // The caller receives the replaced and evicted values and can dispose or report them.
            return removed;
        }
    }

    public T? Peek(string label)
    {
        lock (_lock)
        {
            var index = _items.FindIndex(i => i.Key == label);
            return index < 0 ? null : _items[index].Value;
        }
    }

    /// <summary>
    /// Removes the entry, so a second Take with the same label returns null.
    /// </summary>
    public T? Take(string label)
    {
        lock (_lock)
        {
            var index = _items.FindIndex(i => i.Key == label);
            if (index < 0)
            {
                return null;
            }
            var value = _items[index].Value;
            _items.RemoveAt(index);
            return value;
        }
    }

    public IReadOnlyList<T> Clear()
    {
        lock (_lock)
        {
            var values = _items.Select(i => i.Value).ToArray();
            _items.Clear();
            return values;
        }
    }
}
