using System;
using System.Collections.Generic;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// Puts the exceptions the watch reports into the journal, within limits:
    /// <list type="bullet">
    /// <item>at most a set number of exceptions is inspected per second;</item>
    /// <item>each key is listed once, then again at its 10th, 100th and later powers of
    /// ten;</item>
    /// <item>no new key is listed past a limit.</item>
    /// </list>
    /// The counts are forgotten when the journal is cleared.
    /// </summary>
    internal sealed class ExceptionLog
    {
        private readonly EventRing _ring;
        private readonly Func<DateTimeOffset> _clock;
        private readonly int _maxKeys;
        private readonly int _perSecond;
        /// <summary>
        /// The default value marks a window that has not started yet.
        /// </summary>
        private DateTimeOffset _windowStart;
        private int _inspected;
        private bool _budgetNoted;
        private bool _overflowNoted;
        private long _generation;
        private readonly object _lock = new object();
        private readonly Dictionary<string, int> _counts = new Dictionary<string, int>(StringComparer.Ordinal);

        public ExceptionLog(EventRing ring, Func<DateTimeOffset> clock, int maxKeys = 200, int perSecond = 500)
        {
            _ring = ring ?? throw new ArgumentNullException(nameof(ring));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            _maxKeys = maxKeys;
            _perSecond = perSecond;
        }

        public int KnownKeys
        {
            get
            {
                lock (_lock)
                {
                    return _counts.Count;
                }
            }
        }

        /// <summary>
        /// Whether this exception fits within the budget of the current second. The first
        /// time the budget runs out in a second, a note goes into the journal.
        /// </summary>
        public bool ShouldInspect()
        {
            lock (_lock)
            {
                DateTimeOffset now = _clock();
                // The window is one second from the first exception in it, not aligned to clock
                // seconds.
                if (_windowStart == default(DateTimeOffset) || now - _windowStart >= TimeSpan.FromSeconds(1))
                {
                    _windowStart = now;
                    _inspected = 0;
                    _budgetNoted = false;
                }

                if (_inspected < _perSecond)
                {
                    _inspected++;
                    return true;
                }

                // Only one budget note goes in per window; later refusals in that window are
                // silent.
                if (!_budgetNoted)
                {
                    _budgetNoted = true;
                    // The ring takes its own lock inside this one; the ring never calls back here,
                    // so the lock order stays one way.
                    _ring.Add(
                        EventKinds.Exception,
                        $"Exception watch: more than {_perSecond} exceptions in a second, the rest are not inspected.");
                }

                return false;
            }
        }

        /// <summary>
        /// Counts <paramref name="key"/> and records <paramref name="text"/> when the key
        /// is new, or when its count reaches a power of ten.
        /// </summary>
        public void Report(string key, string text)
        {
            lock (_lock)
            {
                // Counts are reset lazily on the next report after a clear, not at the clear
                // itself.
                ForgetIfJournalWasCleared();
                if (_counts.TryGetValue(key, out int count))
                {
                    count++;
                    _counts[key] = count;
                    // A repeated key is recorded again at counts 10, 100, 1000 and so on, prefixed
                    // with its count, e.g. "x100: ...".
                    if (IsPowerOfTen(count))
                    {
                        _ring.Add(EventKinds.Exception, $"x{count}: {text}");
                    }

                    return;
                }

                // Keys already known keep counting past the limit; only new keys are refused.
                if (_counts.Count >= _maxKeys)
                {
                    if (!_overflowNoted)
                    {
                        _overflowNoted = true;
                        // The overflow note is written once until the journal is cleared.
                        _ring.Add(EventKinds.Exception, "Too many different exceptions: new ones are not listed any more.");
                    }

                    return;
                }

                // Counts are ints, so a key reported past int.MaxValue times would wrap.
                _counts[key] = 1;
                _ring.Add(EventKinds.Exception, text);
            }
        }

        private void ForgetIfJournalWasCleared()
        {
            long generation = _ring.Generation;
            if (generation == _generation)
            {
                return;
            }

            _generation = generation;
            _counts.Clear();
            // _budgetNoted is left alone; it resets with the next one-second window.
            _overflowNoted = false;
        }

        private static bool IsPowerOfTen(int value)
        {
            // Values under 10 are excluded, so 1 does not count as a power of ten here.
            if (value < 10)
            {
                return false;
            }

            // Example: 1000 becomes 1 and returns true; 2000 becomes 2 and returns false.
            while (value % 10 == 0)
            {
                value /= 10;
            }

            return value == 1;
        }
    }

    /// <summary>
    /// A stack frame as the exception watch sees it: the assembly name, the type and the
    /// method.
    /// </summary>
    internal readonly record struct FrameInfo(string Assembly, string Type, string Method);

    /// <summary>
    /// Pure rules of the exception watch, with no Revit and no threading. They decide
    /// which exceptions deserve a journal line, which frame is the plugin's own, and how
    /// an exception is keyed and described.
    /// </summary>
    internal static class ExceptionRules
    {
        /// <summary>
        /// Only the first this-many frames of a trace are searched for the plugin's own
        /// frame.
        /// </summary>
        public const int TopFrames = 8;

        /// <summary>
        /// Exceptions that are the ordinary way to report failure or cancellation, so the
        /// watch stays quiet about them. These are the server's own MCP errors,
        /// cancellations, and thread aborts or interrupts.
        /// </summary>
        public static bool IsExpected(Exception exception)
        {
            // Type names are compared as strings, so the Revit and thread types need no assembly
            // reference.
            return exception is Protocol.McpErrorException
                || exception is System.OperationCanceledException
                || ExpectedTypeNames.Contains(exception.GetType().FullName ?? string.Empty);
        }

        /// <summary>
        /// The first frame whose assembly name starts with <paramref name="assemblyPrefix"/>,
        /// within the top <see cref="TopFrames"/> frames of the trace. Null when none does.
        /// </summary>
        public static FrameInfo? FindOwnFrame(IReadOnlyList<FrameInfo> frames, string assemblyPrefix)
        {
            // Frames below the top eight are never checked, so a plugin frame deeper in the trace
            // yields null.
            int count = Math.Min(frames.Count, TopFrames);
            for (int i = 0; i < count; i++)
            {
                // An empty assembly name is skipped, so an empty prefix cannot match a nameless
                // frame.
                if (frames[i].Assembly.Length > 0
                    && frames[i].Assembly.StartsWith(assemblyPrefix, StringComparison.Ordinal))
                {
                    return frames[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The deduplication key: the exception's full type name plus the frame's type
        /// and method. It is never the type alone, because a helper throws one type in
        /// several unrelated places.
        /// </summary>
        public static string Key(Exception exception, FrameInfo frame)
        {
            return exception.GetType().FullName + "@" + frame.Type + "." + frame.Method;
        }

        /// <summary>
        /// The journal line: the type name, the message and the place it was thrown.
        /// </summary>
        public static string Describe(Exception exception, FrameInfo frame)
        {
            // The short type name is used here, while the key uses the full name.
            return exception.GetType().Name + ": " + exception.Message
                + " in " + frame.Type + "." + frame.Method;
        }

        /// <summary>
        /// Ordinal comparison: the full names must match exactly, including case.
        /// </summary>
        private static readonly HashSet<string> ExpectedTypeNames = new HashSet<string>(StringComparer.Ordinal)
        {
            "Autodesk.Revit.Exceptions.OperationCanceledException",
            "System.Threading.ThreadAbortException",
            "System.Threading.ThreadInterruptedException",
        };
    }
}
