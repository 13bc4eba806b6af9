using System;
using System.Collections.Generic;

namespace AccessPolicy
{
    public sealed class PowerOfTenCounter
    {
        /// <summary>
        /// Call tally per key, compared ordinally, so keys that differ only in case are counted
        /// separately.
        /// </summary>
        private readonly Dictionary<string, long> _counts = new Dictionary<string, long>(StringComparer.Ordinal);
        private readonly object _sync = new object();

        public long NextPowerOfTenIndex(string key)
        {
            lock (_sync)
            {
                // A new key reads as 0, so calls 1, 10, 100 return their count and every other
                // call returns 0.
                _counts.TryGetValue(key, out long count);
                _counts[key] = ++count;
                return IsPowerOfTen(count) ? count : 0L;
            }
        }

        private static bool IsPowerOfTen(long value)
        {
            // Strips trailing zeros: 100 reaches 1, but 120 stops at 12.
            while (value >= 10 && value % 10 == 0)
            {
                value /= 10;
            }
            return value == 1;
        }
    }
}
