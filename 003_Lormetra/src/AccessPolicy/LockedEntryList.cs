/*
 * Keeps a key-value list behind one lock, where the caller supplies both key equality and a
 * liveness check instead of relying on Equals or hashing. Every public method takes the lock,
 * first prunes entries whose key fails the liveness check, and then searches linearly through
 * IndexOf. Each call therefore costs time in proportion to the entry count, and both callbacks run
 * while the lock is held.
 */
using System;
using System.Collections.Generic;

namespace AccessPolicy;

public sealed class LockedEntryList<TKey, TValue> where TKey : class
{
    private Func<TKey, TKey, bool> _comparer;
    private Func<TKey, bool> _isAlive;
    private readonly List<KeyValuePair<TKey, TValue>> _entries;
    private readonly object _sync;

    public LockedEntryList(Func<TKey, TKey, bool> comparer, Func<TKey, bool> isAlive)
    {
        _comparer = comparer;
        _isAlive = isAlive;
        _entries = new List<KeyValuePair<TKey, TValue>>();
        _sync = new object();
    }

    public int GetCount()
    {
        lock (_sync)
        {
            Prune();
            return _entries.Count;
        }
    }

    public bool TryGetValue(TKey key, out TValue? value)
    {
        lock (_sync)
        {
            Prune();
            var index = IndexOf(key);
            value = index >= 0 ? _entries[index].Value : default;
            return index >= 0;
        }
    }

    public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory)
    {
        lock (_sync)
        {
            Prune();
            var index = IndexOf(key);
            if (index >= 0)
            {
                return _entries[index].Value;
            }

            // The factory runs under the lock, so concurrent GetOrAdd calls for equal keys store
            // only one value, and a slow factory blocks every other caller.
            var value = valueFactory(key);
            _entries.Add(new KeyValuePair<TKey, TValue>(key, value));
            return value;
        }
    }

    public void Set(TKey key, TValue value)
    {
        lock (_sync)
        {
            Prune();
            var index = IndexOf(key);
            var entry = new KeyValuePair<TKey, TValue>(key, value);
            if (index >= 0)
            {
                _entries[index] = entry;
                return;
            }

            _entries.Add(entry);
        }
    }

    public bool Remove(TKey key)
    {
        lock (_sync)
        {
            Prune();
            var index = IndexOf(key);
            if (index < 0)
            {
                return false;
            }

            _entries.RemoveAt(index);
            return true;
        }
    }

    private int IndexOf(TKey key)
    {
        for (var i = 0; i < _entries.Count; i++)
        {
            if (_comparer(_entries[i].Key, key))
            {
                return i;
            }
        }

        return -1;
    }

    private void Prune()
    {
        // Drops every entry whose key isAlive rejects, so counts and lookups never include dead
        // keys.
        _entries.RemoveAll(entry => !_isAlive(entry.Key));
    }
}
