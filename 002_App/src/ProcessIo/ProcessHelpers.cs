using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using System.Text;
using Resources;

namespace ProcessIo;

internal static partial class ProcessHelpers
{
#if NETFRAMEWORK
        /// <summary>
        ///     Produces the set difference of two sequences by using the specified <see cref="IEqualityComparer{T}"/> to compare
        ///     values.
        /// </summary>
        /// <param name="first">An <see cref="IEnumerable{T}"/> whose elements that are not also in <paramref name="second"/> will be returned.</param>
        /// <param name="second">An <see cref="IEnumerable{T}"/> whose elements that also occur in the first sequence will cause those elements to be removed from the returned sequence.</param>
        /// <param name="comparer">An <see cref="IEqualityComparer{T}"/> to compare values.</param>
        /// <returns>A sequence that contains the set difference of the elements of two sequences.</returns>
        public static IEnumerable<T> ExceptBy<T, TKey>(
            this IEnumerable<T> first,
            IEnumerable<TKey> second,
            Func<T, TKey> keySelector,
            IEqualityComparer<TKey>? comparer)
        {
            var keys = new HashSet<TKey>(second, comparer);
            foreach (var item in first)
                if (keys.Add(keySelector(item)))
                    yield return item;
        }

        /// <summary>
        ///     Produces the set intersection of two sequences by using the specified <see cref="IEqualityComparer{T}"/> to
        ///     compare values.
        /// </summary>
        /// <returns>A sequence that contains the elements that form the set intersection of two sequences.</returns>
        public static IEnumerable<T> IntersectBy<T, TKey>(
            this IEnumerable<T> first,
            IEnumerable<TKey> second,
            Func<T, TKey> keySelector,
            IEqualityComparer<TKey>? comparer)
        {
            var keys = new HashSet<TKey>(second, comparer);
            foreach (var element in first)
                if (keys.Remove(keySelector(element)))
                    yield return element;
        }

        /// <summary>
        ///     Returns the distinct elements of a sequence, leaving out the given item.
        /// </summary>
        public static IEnumerable<T> Except<T>(
            this IEnumerable<T> target,
            T item,
            IEqualityComparer<T>? comparer)
        {
            var seen = new HashSet<T>(comparer) { item };
            foreach (var element in target)
                if (seen.Add(element))
                    yield return element;
        }

        /// <summary>
        ///     Pairs each element of a sequence with its zero-based position.
        /// </summary>
        public static IEnumerable<(int Index, T Item)> Index<T>(this IEnumerable<T> source)
        {
            var index = 0;
            foreach (var item in source)
            {
                yield return (index, item);
                index++;
            }
        }

        /// <summary>
        ///     Correlates the elements of two sequences by key; outer elements without a match are paired with the default value.
        /// </summary>
        public static IEnumerable<TResult> LeftJoin<TOuter, TInner, TKey, TResult>(
            this IEnumerable<TOuter> outer,
            IEnumerable<TInner> inner,
            Func<TOuter, TKey> outerKeySelector,
            Func<TInner, TKey> innerKeySelector,
            Func<TOuter, TInner, TResult> resultSelector,
            IEqualityComparer<TKey>? comparer)
        {
            var lookup = inner.ToLookup(innerKeySelector, comparer);
            foreach (var outerItem in outer)
            {
                var matched = false;
                foreach (var innerItem in lookup[outerKeySelector(outerItem)])
                {
                    matched = true;
                    yield return resultSelector(outerItem, innerItem);
                }

                if (!matched)
                    yield return resultSelector(outerItem, default(TInner));
            }
        }

        /// <summary>
        ///     Waits for the process to exit and returns everything it wrote to its output and error streams.
        /// </summary>
        public static async Task<(byte[] Output, byte[] Error)> ReadOutputAsync(
            this Process target,
            CancellationToken cancellationToken)
        {
            var output = new MemoryStream();
            var error = new MemoryStream();
            var outputTask = target.StandardOutput.BaseStream.CopyToAsync(output, 81920, cancellationToken);
            var errorTask = target.StandardError.BaseStream.CopyToAsync(error, 81920, cancellationToken);
            await WaitForExitAsync(target, cancellationToken);
            await Task.WhenAll(outputTask, errorTask);
            return (output.ToArray(), error.ToArray());
        }

        /// <summary>
        ///     Reads the whole content of a file.
        /// </summary>
        public static async Task<byte[]> ReadAllBytesAsync(
            string path,
            CancellationToken cancellationToken)
        {
            var options = FileOptions.Asynchronous | FileOptions.SequentialScan;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, options))
            {
                var length = (int)stream.Length;
                var bytes = new byte[length];
                var offset = 0;
                while (offset < length)
                {
                    var read = await stream.ReadAsync(bytes, offset, length - offset, cancellationToken);
                    if (read == 0)
                        throw new EndOfStreamException(string.Format(StringTable.CachedString828(), length - offset));
                    offset += read;
                }

                return bytes;
            }
        }

        /// <summary>
        ///     Reads all lines of a text file.
        /// </summary>
        public static async Task<string[]> ReadAllLinesAsync(
            string path,
            Encoding encoding,
            CancellationToken cancellationToken)
        {
            var lines = new List<string>();
            using (var reader = CreateStreamReader(path, encoding))
            {
                while (!reader.EndOfStream)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var line = await reader.ReadLineAsync();
                    if (line != null)
                        lines.Add(line);
                }
            }

            return lines.ToArray();
        }
#endif
}
