/*
 * Logs caught exceptions as Serilog warnings through one process-wide logger, which stays the
 * silent Logger.None until SetLogger replaces it. Each entry is tagged with the caller's file
 * name, member and line, supplied by the compiler attributes. That caller key goes through a
 * shared throttle, so repeated reports from the same spot are thinned out.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using AccessPolicy;
using Localization;
using Serilog;
using Serilog.Core;
using Lormetra.ModelGuard.Core.Diagnostics;

namespace App.Updates;

internal static class ErrorReporter
{
    private static readonly OccurrenceThrottle Throttle = new();

    private static ILogger _logger = Logger.None;

    /// <summary>Serilog <see cref="ILogger" />.</summary>
    public static ILogger GetLogger()
    {
        return _logger;
    }


    public static void SetLogger(ILogger logger)
    {
        _logger = logger;
    }
    

    public static void Report(Exception e, string? context = null,
        [CallerMemberName] string member = "", [CallerLineNumber] int line = 0, [CallerFilePath] string file = "")
    {
        // Any failure while formatting, throttling or logging is swallowed, so Report itself never
        // throws into the caller's error handling.
        try
        {
            var caller = string.Format(StringTable.Text4(),
                Path.GetFileNameWithoutExtension(file), member, line);

            // Repeats from the same caller are throttled; 0 means this occurrence is not logged.
            var repeats = Throttle.Register(caller);
            if (repeats == 0)
                return;

            GetLogger().Warning(e, StringTable.Text5(), caller,
                context == null ? string.Empty : StringTable.Text6() + context, repeats);
        }
        catch (Exception)
        {
            // do not fail for logging
        }
    }
}
