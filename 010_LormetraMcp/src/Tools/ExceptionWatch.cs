using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// Watches own exceptions via AppDomain.FirstChanceException and unobserved task
/// exceptions. Only exceptions thrown inside an own frame are reported, also those
/// that are caught later. Exceptions of foreign code are ignored.
///
/// The watch only detects exceptions - no rethrow, no suppression.
/// </summary>
internal sealed class ExceptionWatch : IDisposable
{
    // Guards against the watch's own exceptions hitting the handler again.
    [ThreadStatic]
    private static bool _inside;

    /// <summary>
    /// The watch reports through the log and writes only its own failures to the ring directly.
    /// </summary>
    private readonly ExceptionLog _log;
    private readonly EventRing _ring;
    private readonly string _assemblyPrefix;
    /// <summary>
    /// Caches assembly names because the handler runs for every first-chance exception in the
    /// process.
    /// </summary>
    private readonly ConcurrentDictionary<Assembly, string> _names = new ();
    private readonly object _gate = new();
    private bool _started;

    public ExceptionWatch(ExceptionLog log, EventRing ring, string assemblyPrefix = "Lormetra.")
    {
        _log = log ?? throw new ArgumentNullException(nameof(log));
        _ring = ring ?? throw new ArgumentNullException(nameof(ring));
        _assemblyPrefix = assemblyPrefix ?? throw new ArgumentNullException(nameof(assemblyPrefix));
    }

    /// <summary>Starts watching. Repeating calls are no-ops.</summary>
    public void Start()
    {
        // The lock and flag keep the handlers subscribed at most once, so no exception is reported
        // twice.
        lock (_gate)
        {
            if (_started)
                return;

            _started = true;
            AppDomain.CurrentDomain.FirstChanceException += OnFirstChance;
            TaskScheduler.UnobservedTaskException += OnUnobserved;
        }
    }

    /// <summary>Stops watching. Repeating calls are no-ops, so is stopping an idle watch.</summary>
    public void Stop()
    {
        lock (_gate)
        {
            if (!_started)
                return;

            _started = false;
            AppDomain.CurrentDomain.FirstChanceException -= OnFirstChance;
            TaskScheduler.UnobservedTaskException -= OnUnobserved;
        }
    }

    public void Dispose() => Stop();

    // Runs on the thread that threw. _inside keeps exceptions raised in here from
    // recursing into the handler.
    private void OnFirstChance(object sender, FirstChanceExceptionEventArgs e)
    {
        // Per thread: another thread's exception is still handled while this thread is inside.
        if (_inside)
            return;

        _inside = true;
        try
        {
            var exception = e.Exception;
            // Expected exceptions are filtered before the budget gate, so they never use up the
            // per-second budget.
            if (ExceptionRules.IsExpected(exception) || !_log.ShouldInspect())
                return;

            var frame = ExceptionRules.FindOwnFrame(CaptureTop(), _assemblyPrefix);
            if (frame is { } ownFrame)
                _log.Report(ExceptionRules.Key(exception, ownFrame), ExceptionRules.Describe(exception, ownFrame));
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // The failure is only written to the ring, so watching never rethrows into the code
            // that threw.
            _ring.Add("logError", $"Exception watch: {ex.GetType().Name}: {ex.Message}");
        }
        finally
        {
            // Cleared in finally so one failed run cannot silence this thread for good.
            _inside = false;
        }
    }

    // The own place of an unobserved task exception is read from its stack trace text.
    private void OnUnobserved(object sender, UnobservedTaskExceptionEventArgs e)
    {
        try
        {
            // Flatten unwraps nested aggregates, so each inner exception is judged on its own.
            foreach (var exception in e.Exception.Flatten().InnerExceptions)
            {
                // No budget gate here; every unobserved exception with an own place is reported.
                if (ExceptionRules.IsExpected(exception))
                    continue;

                var place = OwnPlace(exception.StackTrace);
                if (place is null)
                    continue;

                var type = exception.GetType();
                // The "unobserved|" prefix keeps these categories apart from first-chance keys of
                // the same place.
                _log.Report(
                    $"unobserved|{type.FullName}@{place}",
                    $"unobserved task exception {type.Name}: {exception.Message} in {place}");
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            _ring.Add("logError", $"Exception watch: {ex.GetType().Name}: {ex.Message}");
        }
    }

    // Returns the first own frame of the stack trace text, without its parameter list.
    private string? OwnPlace(string? stackTrace)
    {
        if (string.IsNullOrEmpty(stackTrace))
            return null;

        // Matches the prefix only right after "at ", the frame line layout of .NET stack trace
        // text.
        var marker = "at " + _assemblyPrefix;
        var index = stackTrace.IndexOf(marker, StringComparison.Ordinal);
        if (index < 0)
            return null;

        // Skips "at ", leaving e.g. "Lormetra.X.Y.M" from "at Lormetra.X.Y.M(Int32 a)".
        index += 3;
        var end = stackTrace.IndexOf('(', index);
        return end >= 0 ? stackTrace[index..end] : null;
    }

    private IReadOnlyList<FrameInfo> CaptureTop()
    {
        // Taken inside the handler, so the stack holds the watch's frames above the thrower's;
        // those are dropped below.
        var frames = new StackTrace(false).GetFrames();
        var result = new List<FrameInfo>(ExceptionRules.TopFrames);
        if (frames is null)
            return result;

        foreach (var item in frames)
        {
            var method = item.GetMethod();
            var declaring = method?.DeclaringType;

            // Frames of this class are the handler itself and must not count as the throwing
            // place.
            if (method is null || declaring is null || declaring == typeof(ExceptionWatch))
                continue;

            // Frames of the runtime's exception handling are skipped.
            if (declaring.FullName?.StartsWith("System.Runtime.EH", StringComparison.Ordinal) == true)
                continue;

            result.Add(new FrameInfo(
                _names.GetOrAdd(declaring.Assembly, a => a.GetName().Name ?? string.Empty),
                declaring.FullName ?? declaring.Name,
                method.Name));

            // Stops early, matching the bound FindOwnFrame applies anyway.
            if (result.Count == ExceptionRules.TopFrames)
                break;
        }

        return result;
    }
}
