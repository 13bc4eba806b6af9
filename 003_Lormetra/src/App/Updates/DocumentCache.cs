#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Updates
{
    /// <summary>
    /// Keeps values associated with documents, tracking a generation number and a stale state per entry.
    /// </summary>
    public sealed class DocumentCache<TDocument, TValue>
        where TDocument : class
        where TValue : class
    {
        private readonly Func<TDocument, TDocument, bool> _referenceEquals;
        private readonly List<CacheEntry> _entries;

        public DocumentCache(Func<TDocument, TDocument, bool> referenceEquals)
        {
            _referenceEquals = referenceEquals;
            _entries = new List<CacheEntry>();
        }

        public int Count => _entries.Count;

        /// <summary>
        /// Adds a new entry with a generation number.
        /// </summary>
        /// <param name="value">The stored value.</param>
        /// <param name="document">The associated document.</param>
        /// <param name="key">Identifier of the entry.</param>
        /// <param name="generation">Optional generation number.</param>
        /// <param name="isPinned">Whether the entry can be evicted together with others of its generation.</param>
        public void AddWithGeneration(TValue value, TDocument? document, string key, long? generation, bool isPinned)
        {
            var entry = new CacheEntry(value, document, key, isPinned);
            entry.SetGeneration(generation);
            entry.SetStale(false);
            this._entries.Add(entry);
        }

        /// <summary>
        /// Adds a new entry marked as stale until it is renewed.
        /// </summary>
        /// <param name="value">The stored value.</param>
        /// <param name="document">The associated document.</param>
        /// <param name="key">Identifier of the entry.</param>
        /// <param name="isPinned">Whether the entry can be evicted together with others of its generation.</param>
        public void AddPinned(TValue value, TDocument? document, string key, bool isPinned)
        {
            var entry = new CacheEntry(value, document, key, isPinned);
            // The entry has no generation until Renew assigns one. Until then, RemoveByGeneration
            // and the pinned grouping in EvictGeneration ignore it.
            entry.SetStale(true);
            this._entries.Add(entry);
        }

        /// <summary>
        /// Gets a value by its identifier and optionally validates the document.
        /// </summary>
        public bool TryGet(string key, TDocument? document, out TValue value)
        {
            foreach (var entry in _entries)
            {
                if (string.Equals(entry.GetKey(), key, StringComparison.Ordinal))
                {
                    // If document is null, don't check document.
                    if (document == null || entry.Document == null || AreSameDocument(entry.Document, document))
                    {
                        value = entry.GetValue();
                        return true;
                    }
                }
            }

            value = default!;
            return false;
        }

        /// <summary>
        /// Assigns the generation number to the stale entries of a document and marks them as current.
        /// </summary>
        public void Renew(TDocument doc, long generation)
        {
            foreach (var entry in _entries)
            {
                // Renew does not change current entries. Stale entries stored without a document
                // never match, because doc is compared with AreSameDocument, so Renew can never
                // revive them.
                if (entry.IsStale() && AreSameDocument(entry.Document, doc))
                {
                    entry.SetStale(false);
                    entry.SetGeneration(generation);
                }
            }
        }

        /// <summary>
        /// Removes entries with a specific generation number for a document.
        /// </summary>
        /// <returns>The number of entries removed.</returns>
        public int RemoveByGeneration(TDocument doc, long generation)
        {
            // Stale entries are skipped here even if they carry this generation. Entries whose
            // generation is null never equal the given value.
            return _entries.RemoveAll((entry) =>
                !entry.IsStale() && entry.GetGeneration() == generation && AreSameDocument(entry.Document, doc));
        }

        /// <summary>
        /// Removes the stale entries of a document.
        /// </summary>
        /// <returns>The number of entries removed.</returns>
        public int RemoveStale(TDocument doc)
        {
            return _entries.RemoveAll((entry) => entry.IsStale() && AreSameDocument(entry.Document, doc));
        }

        /// <summary>
        /// Removes all entries for a specific document, regardless of generation or stale state.
        /// </summary>
        /// <returns>The number of entries removed.</returns>
        public int RemoveDocument(TDocument doc)
        {
            // Stale and current entries of the document are removed alike.
            return _entries.RemoveAll((entry) => AreSameDocument(entry.Document, doc));
        }

        /// <summary>
        /// Drops stale entries, then removes and returns the first entry together with the pinned entries
        /// of the same generation and document.
        /// </summary>
        public IReadOnlyList<TValue> EvictGeneration(out long? generation)
        {
            // This drops stale entries of every document, not only the one being evicted, so
            // values that were never renewed are discarded without being returned.
            _entries.RemoveAll((entry) => entry.IsStale());
            generation = null;

            // The generation stays null when nothing is left, and the method returns an empty
            // list.
            if (_entries.Count == 0)
            {
                return Array.Empty<TValue>();
            }

            // The oldest remaining entry in insertion order is always evicted, whether pinned or
            // not.
            var first = _entries[0];
            generation = first.GetGeneration();
            var entriesQueue = new List<CacheEntry> { first };

            // Only a pinned entry with a generation pulls in others. Pinned entries from other
            // documents or generations stay, and an unpinned or generation-less first entry is
            // evicted alone.
            if (first.IsPinned() && first.GetGeneration().HasValue)
            {
                entriesQueue.AddRange(_entries
                    .Skip(1)
                    .Where(entry => entry.IsPinned() && entry.GetGeneration() == first.GetGeneration() && AreSameDocument(entry.Document, first.Document)));
            }

            foreach (var entry in entriesQueue)
            {
                // CacheEntry does not override Equals, so Remove matches these exact instances
                // even when values or keys repeat.
                _ = _entries.Remove(entry);
            }

            return entriesQueue
                .Select((entry) => entry.GetValue()).ToList();
        }

        private bool AreSameDocument(TDocument? first, TDocument? second)
        {
            // Two nulls count as the same document, but null never matches a real one. The
            // supplied comparer only sees two distinct non-null references.
            if (first == null || second == null)
            {
                return first == null && second == null;
            }

            return ReferenceEquals(first, second) || _referenceEquals(first, second);
        }

        private sealed class CacheEntry
        {
            private readonly TValue _value;
            private readonly TDocument? _document;
            private readonly string _key;
            private readonly bool _isPinned;
            private long? _generation;
            private bool _isStale;

            public CacheEntry(TValue value, TDocument? document, string key, bool isPinned)
            {
                _value = value;
                _document = document;
                _key = key;
                _isPinned = isPinned;
            }

            public TDocument? Document => _document;

            public TValue GetValue()
            {
                return _value;
            }

            public string GetKey()
            {
                return _key;
            }

            public bool IsPinned()
            {
                return _isPinned;
            }

            public long? GetGeneration()
            {
                return _generation;
            }

            public void SetGeneration(long? generation)
            {
                _generation = generation;
            }

            public bool IsStale()
            {
                return _isStale;
            }

            public void SetStale(bool isStale)
            {
                _isStale = isStale;
            }
        }
    }
}
