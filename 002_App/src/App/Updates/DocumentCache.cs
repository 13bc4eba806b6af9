using System;
using System.Collections.Concurrent;
using Autodesk.Revit.DB;

namespace App.Updates
{
    /// <summary>Per-Revit-document memoised values.</summary>
    /// <typeparam name="TValue">Type of the cached value.</typeparam>
    /// <remarks>
    /// <para>
    /// Cache invalidation is the caller's responsibility: the cache holds a
    /// long-lived reference and will keep it until <see cref="Remove(Document)"/>,
    /// <see cref="TryRemove"/>, or <see cref="Clear"/> is called.
    /// </para>
    /// <para>
    /// Thread safety is provided by <see cref="ConcurrentDictionary{TKey,TValue}"/>.
    /// Keys are compared with case-insensitive ordinal comparison.
    /// </para>
    /// </remarks>
    internal sealed class DocumentCache<TValue> where TValue : class
    {
        /// <summary>
        /// Documents are keyed by the string DocumentKey computes, so two documents yielding keys
        /// that differ only in letter case share one entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, TValue> _cache
            = new System.Collections.Concurrent.ConcurrentDictionary<string, TValue>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the cached value for the supplied <paramref name="doc"/>,
        /// invoking <paramref name="factory"/> on a miss to populate the
        /// slot. The factory may be invoked more than once if multiple
        /// threads miss simultaneously (the first to complete wins the
        /// insert).
        /// </summary>
        public TValue GetOrCreate(Document doc, Func<TValue> factory)
        {
            if (doc == null)
                throw new ArgumentNullException(nameof(doc));
            if (factory == null)
                throw new ArgumentNullException(nameof(factory));

            // The key is computed on every call, so all methods must use DocumentKey the same way
            // or lookups and removals would miss each other.
            string key = DocumentKey.ComputeKey(doc);
            // GetOrAdd may run the factory on several racing threads but stores only one result;
            // the other values are discarded, so factories should have no side effects that
            // matter.
            return _cache.GetOrAdd(key, _ => factory());
        }

        /// <summary>
        /// Removes the cached value for <paramref name="doc"/> when one is
        /// currently present. Returns <see langword="true"/> when an entry
        /// was removed. Safe to call from any thread.
        /// </summary>
        public bool TryRemove(Document doc, out TValue value)
        {
            if (doc == null)
                throw new ArgumentNullException(nameof(doc));

            return _cache.TryRemove(DocumentKey.ComputeKey(doc), out value);
        }

        /// <summary>
        /// Removes the cached value for <paramref name="doc"/>. No-op when no
        /// entry is cached; logs nothing.
        /// </summary>
        public void Remove(Document doc)
        {
            if (doc == null)
                throw new ArgumentNullException(nameof(doc));

            // The removed value is discarded; use TryRemove when the caller needs to dispose or
            // inspect it.
            _cache.TryRemove(DocumentKey.ComputeKey(doc), out TValue _);
        }

        /// <summary>Removes every cached entry. Subsequent reads repopulate
        /// from the factory on a per-document basis.</summary>
        public void Clear() => _cache.Clear();
    }
}
