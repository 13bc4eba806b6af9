using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Lormetra.ModelGuard.Core.Diagnostics;

/// <summary>
/// Central channel for exceptions that would otherwise vanish inside deliberate
/// empty catch blocks (network share taken offline, configuration file removed
/// between check and load, user profile unresolvable). The throttle collapses a
/// storm of repeated failures at one site to a small number of log lines.
///
/// The sink is a delegate so Core stays independent of the diagnostics log service.
/// </summary>
public static class CoreLog
{
    /// <summary>Receives (exception, context).</summary>
    public static Action<Exception, string>? Sink { get; set; }

    /// <summary>
    /// Never throws: this runs inside `catch` blocks, so a fault escaping here
    /// would be the same silence again while handling a silence.
    /// </summary>
    public static void Report(
        Exception exception,
        string? context = null,
        [CallerMemberName] string member = "",
        [CallerLineNumber] int line = 0,
        [CallerFilePath] string file = "")
    {
        try
        {
            // Site includes file and line: two different Ex.Message reads in one
            // class must not share a counter, or the second site's first failure
            // could be suppressed because the first site already used occurrence 1.
            string site = $"{Path.GetFileNameWithoutExtension(file)}.{member}:{line}";
            // The throttle counts every call, even those it suppresses and those made while Sink
            // is null.
            long occurrence = _throttle.Register(site);
            // Zero means this occurrence is not due for logging.
            if (occurrence == 0)
            {
                return;
            }
            var suffix = $" (occurrence {occurrence})";
            var label = context is null ? $"{site}{suffix}" : $"{site} — {context}{suffix}";
            // With no sink attached the report is dropped, but it has still been counted.
            Sink?.Invoke(exception, label);
        }
        catch (Exception)
        {
            // Diagnostics must never become a second failure in the same frame.
        }
    }

    private static OccurrenceThrottle _throttle = new();

    /// <summary>
    /// Swapping in a new instance resets all per-site counters.
    /// </summary>
    internal static void ResetForTests() => _throttle = new OccurrenceThrottle();
}
