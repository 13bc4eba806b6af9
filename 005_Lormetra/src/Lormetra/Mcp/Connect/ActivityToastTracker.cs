/*
 * Decides whether one activity event becomes a toast and builds its payload. Process drops events
 * from other Revit processes and every event when toasts are Off. A "start" event becomes a
 * Running toast only in Full mode. An "end" event becomes an Error or Ok toast carrying the
 * summary and a display time, and any other kind yields null. Texts are English or Russian by the
 * constructor flag, and two helpers format plugin names and durations.
 */
using System;
using System.Globalization;

namespace Lormetra.Mcp.Connect
{
    internal sealed class ActivityToastTracker
    {
        private readonly int _currentRevitPid;
        private readonly bool _russian;
        public ActivityToastTracker(int currentRevitPid, bool russian)
        {
            _currentRevitPid = currentRevitPid;
            _russian = russian;
        }

        public ActivityToastPayload Process(ActivityEvent item, McpSettings settings)
        {
            if (item.RevitProcessId != _currentRevitPid)
                return null;
            if (settings.ToastMode == McpToastMode.Off)
                return null;

            string plugin = PluginDisplayName(item.PluginId);
            // Kinds and statuses are compared case-sensitively, so "Start" yields null and an
            // "Error" status takes the Ok path.
            if (item.EventKind == "start")
            {
                if (settings.ToastMode != McpToastMode.Full)
                    return null;
                string text = _russian ? "Выполняется: " + item.Tool
                    : "Running: " + item.Tool;
                return new ActivityToastPayload(
                    ActivityToastState.Running,
                    plugin,
                    text,
                    null,
                    null);
            }
            if (item.EventKind != "end") return null;

            bool failed = item.Status == "error";
            // Ok end events are shown in every mode except Off and ErrorsOnly.
            if (settings.ToastMode == McpToastMode.ErrorsOnly && !failed)
                return null;

            string duration = FormatDuration(item.DurationMs, _russian);
            if (failed)
            {
                string text = _russian
                    ? (duration == null ? "Ошибка: " + item.Tool
                        : "Ошибка: " + item.Tool + " (" + duration + ")")
                    : (duration == null ? "Failed: " + item.Tool
                        : "Failed: " + item.Tool + " (" + duration + ")");
                // Error toasts last at least 8 seconds: a setting of 5 gives 8, and a setting of
                // 12 stays 12.
                int seconds = Math.Max(settings.ToastDurationSeconds, 8);
                return new ActivityToastPayload(
                    ActivityToastState.Error,
                    plugin,
                    text,
                    item.Summary,
                    TimeSpan.FromSeconds(seconds));
            }

            string okText = _russian
                ? (duration == null ? "Готово: " + item.Tool
                    : "Готово: " + item.Tool + " (" + duration + ")")
                : (duration == null ? "Done: " + item.Tool
                    : "Done: " + item.Tool + " (" + duration + ")");
            return new ActivityToastPayload(
                ActivityToastState.Ok,
                plugin,
                okText,
                item.Summary,
                TimeSpan.FromSeconds(settings.ToastDurationSeconds));
        }

        /// <summary>
        /// Empty or whitespace ids fall back to "Lormetra"; known ids are matched
        /// case-insensitively.
        /// </summary>
        private string PluginDisplayName(string pluginId)
        {
            if (string.IsNullOrWhiteSpace(pluginId))
                return "Lormetra";
            switch (pluginId.ToLowerInvariant())
            {
                case "lormetra":
                    return "Lormetra";
                case "adapter":
                    return _russian ? "Lormetra (Revit)" : "Lormetra (Revit)";
                default:
                    // The id keeps its original case here, and PluginNames matches ordinally, so
                    // only an exact lowercase product id gets a product name; any other id comes
                    // back unchanged.
                    return AgentModeTexts.PluginNames(new[] { pluginId })[0];
            }
        }

        private static string FormatDuration(long? ms, bool russian)
        {
            // A null or negative duration drops the parenthesised part from the toast text.
            if (ms == null || ms < 0)
                return null;
            if (ms < 1000)
                return ms.Value.ToString(CultureInfo.InvariantCulture)
                    + (russian ? " мс" : " ms");
            // Invariant culture keeps a dot even in Russian: 999 gives "999 ms", 1000 gives "1.0
            // s" and 1234 gives "1.2 s".
            string seconds = (ms.Value / 1000.0)
                .ToString("0.0", CultureInfo.InvariantCulture);
            return seconds + (russian ? " с" : " s");
        }
    }
}
