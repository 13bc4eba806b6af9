/*
 * Turns tool-call activity events into two outputs: toast notifications and a filterable history
 * list. ActivityToastTracker looks at one event at a time and returns a toast payload, or null
 * when the event's process or the toast mode rules it out. ActivityHistoryViewModel merges start
 * and end events by call id into mutable records under one lock and caps how many it keeps. After
 * each change it rebuilds immutable ActivityHistoryItem snapshots, sorted newest first, then
 * narrowed by Revit process scope, plugin, error flag and search text. Each public mutator that
 * changes state rebuilds while holding the lock and raises Changed after releasing it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lormetra.Mcp.Connect
{
    /// <summary>
    /// Start events carry null Detail and null AutoClose. End events carry the call summary and a
    /// close delay in seconds.
    /// </summary>
    internal sealed record ActivityToastPayload(
        ActivityToastState State,
        string Title,
        string Message,
        string Detail,
        TimeSpan? AutoClose);

    /// <summary>
    /// Keeps no per-event state, only the current Revit process id and the language flag, so
    /// Process can be called for each event independently.
    /// </summary>
    internal sealed class ActivityToastTracker
    {
        private readonly int _currentRevitPid;
        private readonly bool _russian;

        public ActivityToastTracker(int currentRevitPid, bool russian)
        {
            _currentRevitPid = currentRevitPid;
            _russian = russian;
        }

        /// <summary>
        /// Filters run in a fixed order: process id, then mode Off, then event kind, then
        /// ErrorsOnly. For example, in ErrorsOnly mode a "start" returns null because the mode is
        /// not All, an ok "end" returns null, and an error "end" returns an Error payload. Event
        /// kinds are compared case-sensitively here, unlike in the history ingest.
        /// </summary>
        public ActivityToastPayload Process(ActivityEvent item, McpSettings settings)
        {
            // An event with a null process id never equals the current pid, so it produces no
            // toast.
            if (item.RevitProcessId != _currentRevitPid)
                return null;
            if (settings.ToastMode == McpToastMode.Off)
                return null;

            string pluginName = PluginDisplayName(item.PluginId);

            if (item.EventKind == "start")
            {
                if (settings.ToastMode != McpToastMode.All)
                    return null;
                string running = _russian
                    ? "Выполняется: " + item.Tool
                    : "Running: " + item.Tool;
                return new ActivityToastPayload(
                    ActivityToastState.Running,
                    pluginName,
                    running,
                    null,
                    null);
            }

            if (item.EventKind != "end")
                return null;

            bool isError = item.Status == "error";
            if (settings.ToastMode == McpToastMode.ErrorsOnly && !isError)
                return null;

            // A null result means the duration was missing or negative, and the message then drops
            // the parenthesised part.
            string durationText = FormatDuration(item.DurationMs, _russian);

            if (isError)
            {
                string message = _russian
                    ? (durationText == null
                        ? "Ошибка: " + item.Tool
                        : $"Ошибка: {item.Tool} ({durationText})")
                    : (durationText == null
                        ? "Failed: " + item.Tool
                        : $"Failed: {item.Tool} ({durationText})");
                // Error toasts stay up for at least 8 seconds: a setting of 5 gives 8, and a
                // setting of 12 stays 12.
                int seconds = Math.Max(settings.ToastDurationSeconds, 8);
                return new ActivityToastPayload(
                    ActivityToastState.Error,
                    pluginName,
                    message,
                    item.Summary,
                    TimeSpan.FromSeconds(seconds));
            }

            string okMessage = _russian
                ? (durationText == null
                    ? "Готово: " + item.Tool
                    : $"Готово: {item.Tool} ({durationText})")
                : (durationText == null
                    ? "Done: " + item.Tool
                    : $"Done: {item.Tool} ({durationText})");
            return new ActivityToastPayload(
                ActivityToastState.Ok,
                pluginName,
                okMessage,
                item.Summary,
                TimeSpan.FromSeconds(settings.ToastDurationSeconds));
        }

        /// <summary>
        /// Blank ids map to "Lormetra". Any other id is passed as a one-element array to
        /// AgentModeTexts.PluginNames and the first result is used. Unlike FormatPluginName below,
        /// the id is not trimmed first and there is no fallback to the raw id.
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
                    string[] pretty = AgentModeTexts.PluginNames(new[] { pluginId });
                    return pretty[0];
            }
        }

        /// <summary>
        /// Returns null for a missing or negative value. Under one second it shows whole
        /// milliseconds (850 gives "850 ms"). Otherwise it shows seconds with one decimal in
        /// invariant culture (1234 gives "1.2 s").
        /// </summary>
        private static string FormatDuration(long? ms, bool russian)
        {
            if (ms == null || ms.Value < 0)
                return null;
            if (ms.Value < 1000)
                return ms.Value.ToString(CultureInfo.InvariantCulture) + (russian ? " мс" : " ms");
            double seconds = ms.Value / 1000.0;
            return seconds.ToString("0.0", CultureInfo.InvariantCulture) + (russian ? " с" : " s");
        }
    }

    /// <summary>
    /// Immutable row for one call. All display strings are computed once in the constructor, so
    /// reading them later costs nothing and they never change.
    /// </summary>
    internal sealed class ActivityHistoryItem
    {
        internal ActivityHistoryItem(
            string callId,
            DateTimeOffset startedAt,
            DateTimeOffset? completedAt,
            int? revitProcessId,
            string tool,
            string pluginId,
            ActivityHistoryStatus status,
            long? durationMs,
            string summary,
            bool russian)
        {
            CallId = callId;
            StartedAt = startedAt;
            CompletedAt = completedAt;
            RevitProcessId = revitProcessId;
            Tool = tool;
            PluginId = pluginId;
            PluginDisplayName = ActivityHistoryViewModel.FormatPluginName(pluginId);
            Status = status;
            DurationMs = durationMs;
            Summary = summary;
            // Formatted in the timestamp's own offset with invariant culture, so the text does not
            // depend on the UI locale.
            TimeText = startedAt.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            FullTimestampText = startedAt.ToString(
                "yyyy-MM-dd HH:mm:ss",
                CultureInfo.InvariantCulture);
            StatusText = ActivityHistoryViewModel.FormatStatus(status, russian);
            DurationText = ActivityHistoryViewModel.FormatDuration(durationMs, status, russian);
            // Must run last, because FormatDetails reads PluginDisplayName, StatusText,
            // DurationText and FullTimestampText from this instance, and those have to be assigned
            // already.
            DetailsText = ActivityHistoryViewModel.FormatDetails(this, russian);
        }

        public string CallId { get; }

        public DateTimeOffset StartedAt { get; }

        public DateTimeOffset? CompletedAt { get; }

        public int? RevitProcessId { get; }

        public string Tool { get; }

        public string PluginId { get; }

        public string PluginDisplayName { get; }

        public ActivityHistoryStatus Status { get; }

        public long? DurationMs { get; }

        public string Summary { get; }

        public string TimeText { get; }

        public string FullTimestampText { get; }

        public string StatusText { get; }

        public string DurationText { get; }

        public string DetailsText { get; }
    }

    /// <summary>
    /// All mutable state is guarded by _sync. Readers get whole snapshot lists that are replaced,
    /// never edited, on each rebuild.
    /// </summary>
    internal sealed class ActivityHistoryViewModel
    {
        public const int DefaultMaxItems = 500;

        private readonly object _sync = new object();
        /// <summary>
        /// _calls holds every kept record. _byCallId indexes only the records with a non-empty call
        /// id, using exact ordinal keys.
        /// </summary>
        private readonly List<MutableCall> _calls = new List<MutableCall>();
        private readonly Dictionary<string, MutableCall> _byCallId = new Dictionary<string, MutableCall>(StringComparer.Ordinal);
        private readonly int _maxItems;

        /// <summary>
        /// Insertion counter used to break ties in the sort. It is reset by Load and Clear.
        /// </summary>
        private long _nextSequence;
        private McpHistoryScope _scope;
        private string _selectedPluginId;
        private bool _errorsOnly;
        private string _searchText = string.Empty;
        private IReadOnlyList<ActivityHistoryItem> _allItems = Array.Empty<ActivityHistoryItem>();
        private IReadOnlyList<ActivityHistoryItem> _filteredItems = Array.Empty<ActivityHistoryItem>();
        private IReadOnlyList<ActivityPluginFilterOption> _availablePlugins = Array.Empty<ActivityPluginFilterOption>();
        /// <summary>
        /// Count after the scope filter but before the plugin, error and search filters.
        /// </summary>
        private int _scopedCount;

        public ActivityHistoryViewModel(
            int currentRevitPid,
            bool russian,
            McpHistoryScope initialScope = McpHistoryScope.CurrentRevit,
            int maxItems = DefaultMaxItems)
        {
            CurrentRevitPid = currentRevitPid;
            Russian = russian;
            // Undefined enum values fall back to CurrentRevit, here and in the Scope setter.
            _scope = Enum.IsDefined(typeof(McpHistoryScope), initialScope)
                ? initialScope
                : McpHistoryScope.CurrentRevit;
            // A zero or negative cap falls back to 500.
            _maxItems = maxItems > 0 ? maxItems : DefaultMaxItems;
            // Builds empty snapshots so the list properties are never null. No event is raised
            // during construction.
            RebuildViews(notify: false);
        }

        public event Action Changed;

        public int CurrentRevitPid { get; }

        public bool Russian { get; }

        public McpHistoryScope Scope
        {
            get { lock (_sync) return _scope; }
            set
            {
                lock (_sync)
                {
                    McpHistoryScope normalized = Enum.IsDefined(typeof(McpHistoryScope), value)
                        ? value
                        : McpHistoryScope.CurrentRevit;
                    if (_scope == normalized)
                        return;
                    _scope = normalized;
                    RebuildViews(notify: false);
                }
                // Raised outside the lock, so handler code never runs while _sync is held. The
                // early return inside the lock skips the event when nothing changed.
                Changed?.Invoke();
            }
        }

        public string SelectedPluginId
        {
            get { lock (_sync) return _selectedPluginId; }
            set
            {
                // Stored lowercased, and blank means all plugins. RebuildViews may reset it to
                // null when no scoped item has that plugin. Changed still fires in that case.
                string normalized = string.IsNullOrWhiteSpace(value)
                    ? null
                    : value.Trim().ToLowerInvariant();
                lock (_sync)
                {
                    if (string.Equals(_selectedPluginId, normalized, StringComparison.OrdinalIgnoreCase))
                        return;
                    _selectedPluginId = normalized;
                    RebuildViews(notify: false);
                }
                Changed?.Invoke();
            }
        }

        public bool ErrorsOnly
        {
            get { lock (_sync) return _errorsOnly; }
            set
            {
                lock (_sync)
                {
                    if (_errorsOnly == value)
                        return;
                    _errorsOnly = value;
                    RebuildViews(notify: false);
                }
                Changed?.Invoke();
            }
        }

        public string SearchText
        {
            get { lock (_sync) return _searchText; }
            set
            {
                // Compared ordinally after trimming, so a change only in letter case still
                // triggers a rebuild, even though matching ignores case.
                string normalized = (value ?? string.Empty).Trim();
                lock (_sync)
                {
                    if (string.Equals(_searchText, normalized, StringComparison.Ordinal))
                        return;
                    _searchText = normalized;
                    RebuildViews(notify: false);
                }
                Changed?.Invoke();
            }
        }

        public IReadOnlyList<ActivityHistoryItem> AllItems
        {
            get { lock (_sync) return _allItems; }
        }

        public IReadOnlyList<ActivityHistoryItem> FilteredItems
        {
            get { lock (_sync) return _filteredItems; }
        }

        public IReadOnlyList<ActivityPluginFilterOption> AvailablePlugins
        {
            get { lock (_sync) return _availablePlugins; }
        }

        public int ScopedCount
        {
            get { lock (_sync) return _scopedCount; }
        }

        public void LoadFromFeed(
            ActivityFeed feed,
            DateTimeOffset? now = null,
            int daysBack = 2,
            int maxEvents = 500)
        {
            if (feed == null)
                throw new ArgumentNullException(nameof(feed));

            // The current local time is the default reference point. Reading the events is left
            // entirely to the feed.
            Load(feed.ReadRecent(now ?? DateTimeOffset.Now, daysBack, maxEvents));
        }

        /// <summary>
        /// Replaces all history with the given events, processed in order. The cap is applied once,
        /// after everything is ingested, so it keeps the newest records of the final set.
        /// </summary>
        public void Load(IEnumerable<ActivityEvent> events)
        {
            if (events == null)
                throw new ArgumentNullException(nameof(events));
            lock (_sync)
            {
                _calls.Clear();
                _byCallId.Clear();
                _nextSequence = 0;
                foreach (ActivityEvent item in events)
                    IngestLocked(item);
                TrimLocked();
                RebuildViews(notify: false);
            }
            Changed?.Invoke();
        }

        /// <summary>
        /// Returns false, without rebuilding or raising Changed, for null input or an event
        /// IngestLocked rejects. A start for an already finished call is ignored but still counts
        /// as accepted, so views rebuild anyway.
        /// </summary>
        public bool ApplyEvent(ActivityEvent item)
        {
            if (item == null)
                return false;
            lock (_sync)
            {
                if (!IngestLocked(item))
                    return false;
                TrimLocked();
                RebuildViews(notify: false);
            }
            Changed?.Invoke();
            return true;
        }

        public void Clear()
        {
            lock (_sync)
            {
                _calls.Clear();
                _byCallId.Clear();
                _nextSequence = 0;
                RebuildViews(notify: false);
            }
            Changed?.Invoke();
        }

        /// <summary>
        /// Trims and lowercases the id before lookup. If PluginNames hands back the normalized id
        /// unchanged, the trimmed original is shown instead, so " MyPlugin " keeps its casing as
        /// "MyPlugin".
        /// </summary>
        public static string FormatPluginName(string pluginId)
        {
            if (string.IsNullOrWhiteSpace(pluginId))
                return "Lormetra";

            string normalized = pluginId.Trim().ToLowerInvariant();
            if (normalized == "lormetra")
                return "Lormetra";
            if (normalized == "adapter")
                return "Lormetra (Revit)";

            string[] pretty = AgentModeTexts.PluginNames(new[] { normalized });
            return string.Equals(pretty[0], normalized, StringComparison.Ordinal)
                ? pluginId.Trim()
                : pretty[0];
        }

        public static string FormatStatus(ActivityHistoryStatus status, bool russian)
        {
            switch (status)
            {
                case ActivityHistoryStatus.Running:
                    return russian ? "Выполняется" : "Running";
                case ActivityHistoryStatus.Ok:
                    return russian ? "Готово" : "Done";
                case ActivityHistoryStatus.Error:
                    return russian ? "Ошибка" : "Error";
                default:
                    // Any other enum value is shown by its enum name.
                    return status.ToString();
            }
        }

        /// <summary>
        /// A running call with no duration shows "...", and any other missing or negative duration
        /// shows a dash. 999 gives "999 ms" and 61500 gives "61.5 s". There is no minutes form.
        /// </summary>
        public static string FormatDuration(long? durationMs, ActivityHistoryStatus status, bool russian)
        {
            if (status == ActivityHistoryStatus.Running && durationMs == null)
                return "...";

            if (durationMs == null || durationMs.Value < 0)
                return "—";

            if (durationMs.Value < 1000)
                return durationMs.Value.ToString(CultureInfo.InvariantCulture) + (russian ? " мс" : " ms");

            double seconds = durationMs.Value / 1000.0;
            return seconds.ToString("0.0", CultureInfo.InvariantCulture) + (russian ? " с" : " s");
        }

        /// <summary>
        /// Produces six labelled lines, the last without a trailing newline. A null process id
        /// prints as the adapter label. An empty summary falls back to an in-progress or no-details
        /// text, depending on status.
        /// </summary>
        public static string FormatDetails(ActivityHistoryItem item, bool russian)
        {
            if (item == null)
                return string.Empty;

            var builder = new StringBuilder();
            builder
                .Append(russian ? "Инструмент: " : "Tool: ")
                .AppendLine(item.Tool);
            builder
                .Append(russian ? "Плагин: " : "Plugin: ")
                .AppendLine(item.PluginDisplayName);
            builder
                .Append(russian ? "Статус: " : "Status: ")
                .Append(item.StatusText)
                .Append(" (")
                .Append(item.DurationText)
                .AppendLine(")");
            builder
                .Append(russian ? "Время: " : "Time: ")
                .AppendLine(item.FullTimestampText);
            builder
                .Append("Revit PID: ")
                .AppendLine(item.RevitProcessId == null
                    ? (russian ? "адаптер" : "adapter")
                    : item.RevitProcessId.Value.ToString(CultureInfo.InvariantCulture));
            builder.Append(russian ? "Результат: " : "Summary: ")
                .Append(!string.IsNullOrWhiteSpace(item.Summary)
                    ? item.Summary
                    : item.Status == ActivityHistoryStatus.Running
                        ? (russian ? "Выполняется..." : "In progress...")
                        : (russian ? "Нет подробностей" : "No details"));

            return builder.ToString();
        }

        /// <summary>
        /// Caller must hold _sync. Events with a blank tool or kind, or a kind other than start or
        /// end in any casing, are rejected. A trimmed non-empty call id merges events into one
        /// record whichever arrives first. End then start: the start finds a non-Running record and
        /// is ignored. Start then end: the end completes the record.
        /// </summary>
        private bool IngestLocked(ActivityEvent item)
        {
            if (string.IsNullOrWhiteSpace(item.Tool) ||
                string.IsNullOrWhiteSpace(item.EventKind))
                return false;
            bool isEnd = string.Equals(item.EventKind, "end", StringComparison.OrdinalIgnoreCase);
            bool isStart = string.Equals(item.EventKind, "start", StringComparison.OrdinalIgnoreCase);
            if (!isEnd && !isStart)
                return false;

            string callId = (item.CallId ?? string.Empty).Trim();
            MutableCall existing;
            if (callId.Length > 0 && _byCallId.TryGetValue(callId, out existing))
            {
                // The end keeps the start's StartedAt. A duration, process id, plugin or summary
                // that the end event lacks leaves the earlier value in place.
                if (isEnd)
                {
                    existing.CompletedAt = item.Timestamp;
                    existing.Status = string.Equals(
                        item.Status,
                        "error",
                        StringComparison.OrdinalIgnoreCase)
                        ? ActivityHistoryStatus.Error
                        : ActivityHistoryStatus.Ok;
                    existing.DurationMs = item.DurationMs ?? existing.DurationMs;
                    existing.RevitProcessId = item.RevitProcessId ?? existing.RevitProcessId;
                    if (!string.IsNullOrWhiteSpace(item.PluginId))
                        existing.PluginId = item.PluginId.Trim();
                    if (!string.IsNullOrWhiteSpace(item.Tool))
                        existing.Tool = item.Tool.Trim();
                    if (item.Summary != null)
                        existing.Summary = item.Summary;
                }
                else if (existing.Status == ActivityHistoryStatus.Running)
                {
                    // A repeated start only moves the start time and fills the process id while
                    // the call is still running.
                    existing.StartedAt = item.Timestamp;
                    existing.RevitProcessId = item.RevitProcessId ?? existing.RevitProcessId;
                }
                return true;
            }

            // A lone end is back-dated by its duration so it sorts by its real start time. For
            // example, an end at 12:00:05.000 with 2500 ms becomes StartedAt 12:00:02.500.
            DateTimeOffset startedAt = isEnd && item.DurationMs is long durationMs && durationMs >= 0
                ? item.Timestamp.AddMilliseconds(-durationMs)
                : item.Timestamp;
            var status = isStart
                ? ActivityHistoryStatus.Running
                : string.Equals(item.Status, "error", StringComparison.OrdinalIgnoreCase)
                    ? ActivityHistoryStatus.Error
                    : ActivityHistoryStatus.Ok;
            // Events with no call id never merge: each one becomes its own row. A blank plugin id
            // is stored as "lormetra".
            var mutable = new MutableCall
            {
                Sequence = _nextSequence++,
                CallId = callId,
                StartedAt = startedAt,
                CompletedAt = isEnd ? item.Timestamp : null,
                RevitProcessId = item.RevitProcessId,
                Tool = item.Tool.Trim(),
                PluginId = string.IsNullOrWhiteSpace(item.PluginId)
                    ? "lormetra"
                    : item.PluginId.Trim(),
                Status = status,
                DurationMs = isEnd ? item.DurationMs : null,
                Summary = item.Summary
            };
            _calls.Add(mutable);
            if (callId.Length > 0)
                _byCallId[callId] = mutable;
            return true;
        }

        /// <summary>
        /// Sorts newest first and drops everything past the cap. With a cap of 500 and 503 calls,
        /// the 3 oldest go. An index entry is removed only if it points at the removed object. A
        /// later end for a trimmed id then creates a fresh record.
        /// </summary>
        private void TrimLocked()
        {
            if (_calls.Count <= _maxItems)
                return;

            _calls.Sort(CompareDescending);
            for (int i = _maxItems; i < _calls.Count; i++)
            {
                MutableCall removed = _calls[i];
                MutableCall indexed;
                if (removed.CallId.Length > 0 &&
                    _byCallId.TryGetValue(removed.CallId, out indexed) &&
                    ReferenceEquals(indexed, removed))
                {
                    _byCallId.Remove(removed.CallId);
                }
            }
            _calls.RemoveRange(_maxItems, _calls.Count - _maxItems);
        }

        /// <summary>
        /// Rebuilds every snapshot from scratch on each call. In CurrentRevit scope, items whose
        /// pid differs are dropped, including items with a null pid. The plugin list starts with a
        /// null "all" option, followed by distinct plugins from scoped items ordered by display
        /// name.
        /// </summary>
        private void RebuildViews(bool notify)
        {
            _calls.Sort(CompareDescending);
            var all = new ActivityHistoryItem[_calls.Count];
            for (int i = 0; i < _calls.Count; i++)
                all[i] = _calls[i].ToImmutable(Russian);

            _allItems = all;
            var scoped = new List<ActivityHistoryItem>(all.Length);
            foreach (ActivityHistoryItem item in all)
            {
                if (_scope == McpHistoryScope.CurrentRevit &&
                    item.RevitProcessId != CurrentRevitPid)
                    continue;
                scoped.Add(item);
            }
            _scopedCount = scoped.Count;

            var plugins = new List<ActivityPluginFilterOption>();
            plugins.Add(new ActivityPluginFilterOption(
                null,
                Russian ? "Все плагины" : "All plugins"));
            var pluginSet = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (ActivityHistoryItem item in scoped)
            {
                // Because the items are sorted newest first, the newest item's display name wins
                // for each plugin key.
                string key = item.PluginId.ToLowerInvariant();
                if (!pluginSet.ContainsKey(key))
                    pluginSet[key] = item.PluginDisplayName;
            }
            foreach (var entry in pluginSet.OrderBy(p => p.Value, StringComparer.OrdinalIgnoreCase))
                plugins.Add(new ActivityPluginFilterOption(entry.Key, entry.Value));
            _availablePlugins = plugins;

            // Clears a selection that no longer matches any scoped plugin, so the filter below
            // cannot hide every row.
            if (_selectedPluginId != null && !pluginSet.ContainsKey(_selectedPluginId))
                _selectedPluginId = null;

            var filtered = new List<ActivityHistoryItem>(scoped.Count);
            foreach (ActivityHistoryItem item in scoped)
            {
                if (_selectedPluginId != null &&
                    !string.Equals(item.PluginId, _selectedPluginId, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (_errorsOnly && item.Status != ActivityHistoryStatus.Error)
                    continue;
                if (_searchText.Length > 0 && !MatchesSearch(item, _searchText))
                    continue;
                filtered.Add(item);
            }
            _filteredItems = filtered;

            // Every caller in this class passes false and raises Changed itself after leaving the
            // lock.
            if (notify)
                Changed?.Invoke();
        }

        /// <summary>
        /// Matches case-insensitively on tool, plugin id, display name, status text and summary.
        /// The process id is matched as digits, so "12" matches pid 12345.
        /// </summary>
        private static bool MatchesSearch(ActivityHistoryItem item, string needle)
        {
            if (ContainsIgnoreCase(item.Tool, needle) ||
                ContainsIgnoreCase(item.PluginId, needle) ||
                ContainsIgnoreCase(item.PluginDisplayName, needle) ||
                ContainsIgnoreCase(item.StatusText, needle))
                return true;
            if (!string.IsNullOrEmpty(item.Summary) &&
                ContainsIgnoreCase(item.Summary, needle))
                return true;
            if (item.RevitProcessId != null &&
                item.RevitProcessId.Value.ToString(CultureInfo.InvariantCulture)
                    .IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            return false;
        }

        private static bool ContainsIgnoreCase(string source, string needle)
        {
            return source.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Orders newest StartedAt first, comparing instants regardless of offset. Ties go to the
        /// higher Sequence, so with sequences 3 and 7 at the same instant, 7 comes first.
        /// </summary>
        private static int CompareDescending(MutableCall a, MutableCall b)
        {
            int byTime = b.StartedAt.CompareTo(a.StartedAt);
            return byTime != 0 ? byTime : b.Sequence.CompareTo(a.Sequence);
        }

        /// <summary>
        /// Working record edited only under _sync. ToImmutable copies it into a display snapshot
        /// with language-specific texts.
        /// </summary>
        private sealed class MutableCall
        {
            public long Sequence { get; set; }

            public string CallId { get; set; } = string.Empty;

            public DateTimeOffset StartedAt { get; set; }

            public DateTimeOffset? CompletedAt { get; set; }

            public int? RevitProcessId { get; set; }

            public string Tool { get; set; } = string.Empty;

            public string PluginId { get; set; } = string.Empty;

            public ActivityHistoryStatus Status { get; set; }

            public long? DurationMs { get; set; }

            public string Summary { get; set; }

            public ActivityHistoryItem ToImmutable(bool russian)
            {
                return new ActivityHistoryItem(
                    CallId,
                    StartedAt,
                    CompletedAt,
                    RevitProcessId,
                    Tool,
                    PluginId,
                    Status,
                    DurationMs,
                    Summary,
                    russian);
            }
        }
    }
}
