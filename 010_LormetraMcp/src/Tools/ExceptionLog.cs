using System;
using System.Collections.Generic;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// Decides when an exception recording is omitted and groups repetitions of the same
/// exception.
///
/// The first recording of a category is written in full. Every next recording of a
/// category increases its counter. A repeat is written as "x<count>: <text>", and only
/// at counts of 10, 100, 1_000, ....
///
/// The type is kept free of Revit dependencies so that it stays testable. Time and the
/// shared journal are injected.
/// </summary>
internal sealed class ExceptionLog
{
    /// <summary>
    /// One lock guards the counts, the rate window and both notice flags, so the budget gate and
    /// reporting never interleave.
    /// </summary>
    private readonly object _lock = new();
    private readonly Dictionary<string, int> _counts = new (StringComparer.Ordinal);
    private readonly EventRing _ring;
    private readonly Func<DateTimeOffset> _clock;
    private readonly int _maxKeys;
    private readonly int _perSecond;

    /// <summary>
    /// default marks a window that never started, so the first call always opens a fresh one.
    /// </summary>
    private DateTimeOffset _windowStart;
    private int _inspected;
    private bool _budgetNoted;
    private bool _overflowNoted;

    // The journal carries a generation that changes with every clear. A cleared journal
    // takes the category memory along.
    private long _generation;

    public ExceptionLog(EventRing ring, Func<DateTimeOffset> clock,
        int maxKeys = 200, int perSecond = 500)
    {
        _ring = ring ?? throw new ArgumentNullException(nameof(ring));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _maxKeys = maxKeys;
        _perSecond = perSecond;
    }

    /// <summary>Number of known categories.</summary>
    public int KnownKeys
    {
        get
        {
            lock (_lock)
                return _counts.Count;
        }
    }

    /// <summary>
    /// Budget gate. More than the configured number of exceptions per second are not
    /// inspected any more - one journal line marks this.
    /// </summary>
    public bool ShouldInspect()
    {
        lock (_lock)
        {
            var now = _clock();
            // The window is fixed, not sliding: it restarts one second after its start, whatever
            // happened in between.
            if (_windowStart == default || now - _windowStart >= TimeSpan.FromSeconds(1))
            {
                _windowStart = now;
                _inspected = 0;
                _budgetNoted = false;
            }

            // With perSecond 500, calls 1 to 500 of a window pass and call 501 writes the single
            // notice line.
            if (_inspected < _perSecond)
            {
                _inspected++;
                return true;
            }

            // The notice is written once per window, since a new window resets the flag.
            if (!_budgetNoted)
            {
                _budgetNoted = true;
                _ring.Add(
                    "exception",
                    $"Exception watch: more than {_perSecond} exceptions in a second, the rest are not inspected.");
            }

            return false;
        }
    }

    /// <summary>
    /// Reports an own exception category. The first recording is written unchanged,
    /// repeats are written as "x<count>: <text>" when the count is a power of ten.
    /// </summary>
    public void Report(string key, string text)
    {
        lock (_lock)
        {
            // Runs before the lookup so that a cleared journal starts every category again as a
            // first recording.
            ForgetIfJournalWasCleared();

            if (_counts.TryGetValue(key, out var count))
            {
                count++;
                _counts[key] = count;

                // Counts 10, 100 and 1000 are written; counts 20, 110 or 999 are only counted.
                if (IsPowerOfTen(count))
                    _ring.Add("exception", $"x{count}: {text}");

                return;
            }

            // Only new categories are refused at the limit; known ones keep counting, and the
            // notice appears once until the journal is cleared.
            if (_counts.Count >= _maxKeys)
            {
                if (!_overflowNoted)
                {
                    _overflowNoted = true;
                    _ring.Add("exception", "Too many different exceptions: new ones are not listed any more.");
                }

                return;
            }

            _counts[key] = 1;
            _ring.Add("exception", text);
        }
    }

    private void ForgetIfJournalWasCleared()
    {
        var generation = _ring.Generation;
        if (generation == _generation)
            return;

        _generation = generation;
        _counts.Clear();
        _overflowNoted = false;
    }

    /// <summary>
    /// Values below 10 are excluded, so a count of 1 is never written as a repeat.
    /// </summary>
    private static bool IsPowerOfTen(int value)
    {
        if (value < 10)
            return false;

        // Strips trailing zeros: 1000 becomes 1 and passes, 1200 becomes 12 and fails.
        while (value % 10 == 0)
            value /= 10;

        return value == 1;
    }
}
