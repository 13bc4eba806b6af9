using System;
using System.Collections.Generic;

namespace Lormetra.ModelGuard.Core.Diagnostics;

/// <summary>
/// Decides whether the n-th occurrence of a repeatedly-hit failure site is
/// worth writing to the log. The first hit is always reported; after that a
/// site is reported only at power-of-ten occurrences (10, 100, 1000, ...), which
/// keeps the log bounded while still revealing that a failure is ongoing.
/// Pure and deterministic for tests.
/// </summary>
public sealed class OccurrenceThrottle
{
    private readonly Dictionary<string, long> _counts = new(StringComparer.Ordinal);
    private readonly object _sync = new();

    /// <summary>Returns the site's 1-based occurrence count, or 0 when not due.</summary>
    public long Register(string site)
    {
        lock (_sync)
        {
            // An unseen site reads as 0, so its first hit becomes 1 and is reported.
            _counts.TryGetValue(site, out var seen);
            _counts[site] = seen + 1;
            return IsPowerOfTen(seen + 1) ? seen + 1 : 0;
        }
    }

    private static bool IsPowerOfTen(long value)
    {
        // Strips trailing zeros: 100 becomes 10 and then 1, which is true. 20 ends at 2, which is
        // false. 0 stays 0, which is false.
        for (; value >= 10 && value % 10 == 0; value /= 10)
        {
        }

        return value == 1;
    }
}
