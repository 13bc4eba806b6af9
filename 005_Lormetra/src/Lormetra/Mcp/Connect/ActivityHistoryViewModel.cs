/*
 * Merges MCP call start and end events into one mutable record per call, caps how many are kept,
 * and publishes immutable, localized rows for a history table. Every change takes the same path
 * under the `_sync` lock: `Load`, `LoadFromFeed` or `ApplyEvent` ingest events, `TrimLocked`
 * enforces the cap, and `RebuildViews` re-sorts and recomputes the scoped, plugin-option and
 * filtered snapshots. Filter setters normalize their input and rebuild only when the value
 * actually changes. `Changed` is raised after the lock is released. `ActivityHistoryItem`
 * precomputes its display texts once, using the static formatters of the view model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lormetra.Mcp.Connect;

/// <summary>
/// Immutable projection of one MCP call (start plus optional end event) in the history table.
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
        // `DateTimeOffset` formats the clock time in its own offset, and the invariant culture
        // keeps these strings the same in both languages.
        TimeText = startedAt.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        FullTimestampText = startedAt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        StatusText = ActivityHistoryViewModel.FormatStatus(status, russian);
        DurationText = ActivityHistoryViewModel.FormatDuration(durationMs, status, russian);
        // Must stay last, because `FormatDetails` reads the tool, display name, status, duration,
        // timestamp, process id and summary already assigned to this instance.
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
/// Thread-safe view model backing the standalone MCP activity history window.
/// Incoming activity events (start and end) are merged by call_id, then filtered
/// by scope, plugin, status and free-text search.
/// </summary>
internal sealed class ActivityHistoryViewModel
{
    public const int DefaultMaxItems = 500;

    private readonly object _sync = new();
    private readonly List<MutableCall> _calls = new();
    /// <summary>
    /// Maps a trimmed call id to its record in `_calls` with ordinal, case-sensitive keys; events
    /// with a blank call id are stored only in `_calls` and can never be merged.
    /// </summary>
    private readonly Dictionary<string, MutableCall> _byCallId = new(StringComparer.Ordinal);
    private readonly int _maxItems;

    /// <summary>
    /// Insertion counter that breaks ties in `CompareDescending` when two calls share a start time;
    /// `Load` and `Clear` reset it to zero.
    /// </summary>
    private long _nextSequence;
    private McpHistoryScope _scope;
    private string? _selectedPluginId;
    private bool _errorsOnly;
    private string _searchText = string.Empty;

    /// <summary>
    /// `RebuildViews` replaces these snapshots with new collections instead of mutating them, so a
    /// reference a caller got from a getter is not changed later by this class.
    /// </summary>
    private IReadOnlyList<ActivityHistoryItem> _allItems = Array.Empty<ActivityHistoryItem>();
    private IReadOnlyList<ActivityHistoryItem> _filteredItems = Array.Empty<ActivityHistoryItem>();
    private IReadOnlyList<ActivityPluginFilterOption> _availablePlugins = Array.Empty<ActivityPluginFilterOption>();
    /// <summary>
    /// Stores how many rows pass the scope test alone; `ScopedCount` exposes it.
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
        // An undefined enum value falls back to `CurrentRevit`, the same rule the `Scope` setter
        // applies.
        _scope = Enum.IsDefined(typeof(McpHistoryScope), initialScope)
            ? initialScope
            : McpHistoryScope.CurrentRevit;
        // A zero or negative cap falls back to 500.
        _maxItems = maxItems > 0 ? maxItems : DefaultMaxItems;
        // Builds the empty views so that `AvailablePlugins` already contains the "All plugins"
        // option before any events are loaded.
        RebuildViews(notify: false);
    }

    public event Action? Changed;

    public int CurrentRevitPid { get; }

    public bool Russian { get; }

    public McpHistoryScope Scope
    {
        get
        {
            lock (_sync)
            {
                return _scope;
            }
        }

        set
        {
            lock (_sync)
            {
                var normalized = Enum.IsDefined(typeof(McpHistoryScope), value)
                    ? value
                    : McpHistoryScope.CurrentRevit;

                // An unchanged value returns early, with no rebuild and no `Changed` event.
                if (_scope == normalized)
                {
                    return;
                }

                _scope = normalized;
                RebuildViews(notify: false);
            }

            // Handlers run after the lock is released, so they can call back into the getters.
            Changed?.Invoke();
        }
    }

    public string? SelectedPluginId
    {
        get
        {
            lock (_sync)
            {
                return _selectedPluginId;
            }
        }

        set
        {
            // Blank input means no plugin filter; otherwise the id is trimmed and lowercased, so "
            // Adapter " becomes "adapter".
            var normalized = string.IsNullOrWhiteSpace(value) ? null : value.Trim().ToLowerInvariant();
            lock (_sync)
            {
                if (string.Equals(_selectedPluginId, normalized, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _selectedPluginId = normalized;
                // The rebuild resets the selection to null when the id does not occur among the
                // scoped rows, so selecting an unknown plugin ends up as "all plugins".
                RebuildViews(notify: false);
            }

            Changed?.Invoke();
        }
    }

    public bool ErrorsOnly
    {
        get
        {
            lock (_sync)
            {
                return _errorsOnly;
            }
        }

        set
        {
            lock (_sync)
            {
                if (_errorsOnly == value)
                {
                    return;
                }

                _errorsOnly = value;
                RebuildViews(notify: false);
            }

            Changed?.Invoke();
        }
    }

    public string SearchText
    {
        get
        {
            lock (_sync)
            {
                return _searchText;
            }
        }

        set
        {
            // Null becomes empty, which turns the search filter off; the ordinal comparison means
            // a change in letter case alone still triggers a rebuild.
            var normalized = value?.Trim() ?? string.Empty;
            lock (_sync)
            {
                if (string.Equals(_searchText, normalized, StringComparison.Ordinal))
                {
                    return;
                }

                _searchText = normalized;
                RebuildViews(notify: false);
            }

            Changed?.Invoke();
        }
    }

    public IReadOnlyList<ActivityHistoryItem> AllItems
    {
        get
        {
            lock (_sync)
            {
                return _allItems;
            }
        }
    }

    public IReadOnlyList<ActivityHistoryItem> FilteredItems
    {
        get
        {
            lock (_sync)
            {
                return _filteredItems;
            }
        }
    }

    public IReadOnlyList<ActivityPluginFilterOption> AvailablePlugins
    {
        get
        {
            lock (_sync)
            {
                return _availablePlugins;
            }
        }
    }

    /// <summary>
    /// Number of calls in the active revit scope before plugin/status/search filters are applied.
    /// </summary>
    public int ScopedCount
    {
        get
        {
            lock (_sync)
            {
                return _scopedCount;
            }
        }
    }

    public void LoadFromFeed(
        ActivityFeed feed,
        DateTimeOffset? now = null,
        int daysBack = 2,
        int maxEvents = 500)
    {
        if (feed == null)
        {
            throw new ArgumentNullException(nameof(feed));
        }

        // When `now` is omitted, the current local time is used; whatever the feed returns then
        // replaces the whole history through `Load`.
        var events = feed.ReadRecent(now ?? DateTimeOffset.Now, daysBack, maxEvents);
        Load(events);
    }

    public void Load(IEnumerable<ActivityEvent> events)
    {
        if (events == null)
        {
            throw new ArgumentNullException(nameof(events));
        }

        lock (_sync)
        {
            // Loading replaces the history rather than appending to it, so the call index and the
            // sequence counter start over too.
            _calls.Clear();
            _byCallId.Clear();
            _nextSequence = 0;

            foreach (var ev in events)
            {
                IngestLocked(ev);
            }

            // Trimming happens only after every event is ingested, so a start and its end can
            // merge before the cap applies; 600 distinct calls end up as the 500 with the latest
            // start times.
            TrimLocked();
            RebuildViews(notify: false);
        }

        Changed?.Invoke();
    }

    /// <summary>
    /// Merges a single feed event into the history. Returns false when the event is not a usable call start or end.
    /// </summary>
    public bool ApplyEvent(ActivityEvent item)
    {
        if (item == null)
        {
            return false;
        }

        lock (_sync)
        {
            if (!IngestLocked(item))
            {
                // A rejected event leaves the history untouched and raises no `Changed`.
                return false;
            }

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

    public static string FormatPluginName(string pluginId)
    {
        if (string.IsNullOrWhiteSpace(pluginId))
        {
            // A blank id is shown as "Lormetra", which matches the "lormetra" default that
            // `IngestLocked` stores for events without a plugin.
            return "Lormetra";
        }

        var normalized = pluginId.Trim();
        var key = normalized.ToLowerInvariant();
        if (key == "lormetra")
        {
            return "Lormetra";
        }

        if (key == "adapter")
        {
            return "Lormetra (Revit)";
        }

        var display = AgentModeTexts.PluginNames(new[] { key })[0];
        // If the lookup returns the lowercased key itself, the trimmed input keeps its original
        // casing: "MyPlugin" becomes "MyPlugin", not "myplugin".
        return string.Equals(display, key, StringComparison.Ordinal) ? normalized : display;
    }

    public static string FormatStatus(ActivityHistoryStatus status, bool russian)
    {
        return status switch
        {
            ActivityHistoryStatus.Running => russian ? "Выполняется" : "Running",
            ActivityHistoryStatus.Ok => russian ? "Готово" : "Done",
            ActivityHistoryStatus.Error => russian ? "Ошибка" : "Error",
            _ => status.ToString()
        };
    }

    public static string FormatDuration(long? durationMs, ActivityHistoryStatus status, bool russian)
    {
        // A running call with no duration yet shows "..."; any other missing or negative duration
        // shows a dash.
        if (status == ActivityHistoryStatus.Running && durationMs == null)
        {
            return "...";
        }

        if (durationMs == null || durationMs < 0)
        {
            return "—";
        }

        if (durationMs < 1000)
        {
            return durationMs.Value.ToString(CultureInfo.InvariantCulture) + (russian ? " мс" : " ms");
        }

        // One second or more is shown as seconds with one decimal, so 2340 ms becomes "2.3 s",
        // while 999 ms stays "999 ms".
        var seconds = durationMs.Value / 1000.0;
        return seconds.ToString("0.0", CultureInfo.InvariantCulture) + (russian ? " с" : " s");
    }

    public static string FormatDetails(ActivityHistoryItem? item, bool russian)
    {
        if (item == null)
        {
            return string.Empty;
        }

        var builder = new StringBuilder();
        builder.Append(russian ? "Инструмент: " : "Tool: ").AppendLine(item.Tool);
        builder.Append(russian ? "Плагин: " : "Plugin: ").AppendLine(item.PluginDisplayName);
        builder.Append(russian ? "Статус: " : "Status: ")
            .Append(item.StatusText)
            .Append(" (")
            .Append(item.DurationText)
            .AppendLine(")");
        builder.Append(russian ? "Время: " : "Time: ").AppendLine(item.FullTimestampText);
        // A call without a Revit process id is labelled "adapter" in the details.
        builder.Append("Revit PID: ")
            .AppendLine(item.RevitProcessId?.ToString(CultureInfo.InvariantCulture)
                ?? (russian ? "адаптер" : "adapter"));
        builder
            .Append(russian ? "Результат: " : "Summary: ")
            .Append(
                !string.IsNullOrWhiteSpace(item.Summary)
                    ? item.Summary
                    : item.Status == ActivityHistoryStatus.Running
                        ? russian ? "Выполняется..." : "In progress..."
                        : russian ? "Нет подробностей" : "No details");
        return builder.ToString();
    }

    private bool IngestLocked(ActivityEvent item)
    {
        // Only events that have a tool name and whose kind is "start" or "end", in any letter
        // case, are accepted.
        if (string.IsNullOrWhiteSpace(item.Tool) || string.IsNullOrWhiteSpace(item.EventKind))
        {
            return false;
        }

        var isEnd = string.Equals(item.EventKind, "end", StringComparison.OrdinalIgnoreCase);
        var isStart = string.Equals(item.EventKind, "start", StringComparison.OrdinalIgnoreCase);
        if (!isEnd && !isStart)
        {
            return false;
        }

        var callId = (item.CallId ?? string.Empty).Trim();
        var hasCallId = callId.Length > 0;
        MutableCall? existing = null;
        // `merged` is true only when the call id is non-blank and already indexed; `existing` is
        // non-null exactly in that case.
        var merged = hasCallId && _byCallId.TryGetValue(callId, out existing);

        if (merged)
        {
            if (isEnd)
            {
                existing!.CompletedAt = item.Timestamp;
                // Only an end status equal to "error", in any letter case, counts as an error; any
                // other value, including null, counts as success.
                existing.Status = string.Equals(item.Status, "error", StringComparison.OrdinalIgnoreCase)
                    ? ActivityHistoryStatus.Error
                    : ActivityHistoryStatus.Ok;
                // Duration and process id keep their earlier values when the end event lacks them;
                // plugin and tool are overwritten only by non-blank values, while a non-null
                // summary, even an empty one, always replaces the earlier summary.
                existing.DurationMs = item.DurationMs ?? existing.DurationMs;
                existing.RevitProcessId = item.RevitProcessId ?? existing.RevitProcessId;
                if (!string.IsNullOrWhiteSpace(item.PluginId))
                {
                    existing.PluginId = item.PluginId!.Trim();
                }

                if (!string.IsNullOrWhiteSpace(item.Tool))
                {
                    existing.Tool = item.Tool.Trim();
                }

                if (item.Summary != null)
                {
                    existing.Summary = item.Summary;
                }
            }
            else if (existing!.Status == ActivityHistoryStatus.Running)
            {
                existing.StartedAt = item.Timestamp;
                existing.RevitProcessId = item.RevitProcessId ?? existing.RevitProcessId;
            }

            return true;
        }

        DateTimeOffset startedAt;
        if (isEnd && item.DurationMs is { } durationMs && durationMs >= 0)
        {
            // An end with no earlier start has its start time reconstructed from the duration: an
            // end at 10:00:05.000 with 1500 ms gives 10:00:03.500.
            startedAt = item.Timestamp.AddMilliseconds(-durationMs);
        }
        else
        {
            startedAt = item.Timestamp;
        }

        var status = isStart
            ? ActivityHistoryStatus.Running
            : string.Equals(item.Status, "error", StringComparison.OrdinalIgnoreCase)
                ? ActivityHistoryStatus.Error
                : ActivityHistoryStatus.Ok;

        var call = new MutableCall
        {
            CallId = callId,
            Sequence = _nextSequence++,
            StartedAt = startedAt,
            CompletedAt = isEnd ? item.Timestamp : null,
            RevitProcessId = item.RevitProcessId,
            Tool = item.Tool.Trim(),
            PluginId = string.IsNullOrWhiteSpace(item.PluginId) ? "lormetra" : item.PluginId!.Trim(),
            Status = status,
            DurationMs = isEnd ? item.DurationMs : null,
            Summary = item.Summary
        };

        _calls.Add(call);
        if (hasCallId)
        {
            // Only new ids reach this point, because known ids took the merge branch above.
            _byCallId[callId] = call;
        }

        return true;
    }

    private void TrimLocked()
    {
        if (_calls.Count <= _maxItems)
        {
            return;
        }

        // Sorting newest first makes the tail beyond the cap the oldest calls; an index entry is
        // removed only if it points to that exact removed record.
        _calls.Sort(CompareDescending);
        for (var i = _maxItems; i < _calls.Count; i++)
        {
            var removed = _calls[i];
            if (removed.CallId.Length > 0
                && _byCallId.TryGetValue(removed.CallId, out var indexed)
                && ReferenceEquals(indexed, removed))
            {
                _byCallId.Remove(removed.CallId);
            }
        }

        _calls.RemoveRange(_maxItems, _calls.Count - _maxItems);
    }

    private void RebuildViews(bool notify)
    {
        // The sort is repeated on every rebuild because a merge can change `StartedAt` and move a
        // call.
        _calls.Sort(CompareDescending);
        var ordered = new ActivityHistoryItem[_calls.Count];
        for (var i = 0; i < _calls.Count; i++)
        {
            // Every rebuild creates new items for all calls, so texts and statuses reflect the
            // latest merges.
            ordered[i] = _calls[i].ToImmutable(Russian);
        }

        _allItems = ordered;

        var scoped = new List<ActivityHistoryItem>(ordered.Length);
        foreach (var item in ordered)
        {
            // In `CurrentRevit` scope, rows whose process id differs from the current one are
            // excluded, including rows with no process id at all; any other scope value keeps
            // every row.
            if (_scope == McpHistoryScope.CurrentRevit && item.RevitProcessId != CurrentRevitPid)
            {
                continue;
            }

            scoped.Add(item);
        }

        _scopedCount = scoped.Count;

        var plugins = new List<ActivityPluginFilterOption>
        {
            new(null, Russian ? "Все плагины" : "All plugins")
        };

        // Plugin ids are compared case-insensitively, and because `scoped` is newest first, each
        // plugin's display name comes from its most recent row; the options are sorted by that
        // name after the leading "All plugins" entry with a null id.
        var seenPlugins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in scoped)
        {
            var key = item.PluginId.ToLowerInvariant();
            if (!seenPlugins.ContainsKey(key))
            {
                seenPlugins[key] = item.PluginDisplayName;
            }
        }

        foreach (var entry in seenPlugins.OrderBy(p => p.Value, StringComparer.OrdinalIgnoreCase))
        {
            plugins.Add(new ActivityPluginFilterOption(entry.Key, entry.Value));
        }

        _availablePlugins = plugins;

        // Clears a selection whose plugin no longer appears in scope, for example after switching
        // to `CurrentRevit` when that plugin was used only in another Revit process.
        if (_selectedPluginId != null && !seenPlugins.ContainsKey(_selectedPluginId))
        {
            _selectedPluginId = null;
        }

        var filtered = new List<ActivityHistoryItem>(scoped.Count);
        foreach (var item in scoped)
        {
            // Rows must pass all three filters in turn: plugin, errors only, then search text.
            if (_selectedPluginId != null
                && !string.Equals(item.PluginId, _selectedPluginId, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (_errorsOnly && item.Status != ActivityHistoryStatus.Error)
            {
                continue;
            }

            if (_searchText.Length > 0 && !MatchesSearch(item, _searchText))
            {
                continue;
            }

            filtered.Add(item);
        }

        _filteredItems = filtered;
        if (notify)
        {
            Changed?.Invoke();
        }
    }

    private static bool MatchesSearch(ActivityHistoryItem item, string needle)
    {
        // The search matches the tool, the plugin id, the display name, the localized status text,
        // the summary or the digits of the process id, all case-insensitively; in English, "err"
        // matches every row whose status is Error.
        return ContainsIgnoreCase(item.Tool, needle)
            || ContainsIgnoreCase(item.PluginId, needle)
            || ContainsIgnoreCase(item.PluginDisplayName, needle)
            || ContainsIgnoreCase(item.StatusText, needle)
            || (!string.IsNullOrEmpty(item.Summary) && ContainsIgnoreCase(item.Summary, needle))
            || (item.RevitProcessId is { } pid && pid.ToString(CultureInfo.InvariantCulture).IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0);
    }

    private static bool ContainsIgnoreCase(string source, string needle)
    {
        return source.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private static int CompareDescending(MutableCall a, MutableCall b)
    {
        // Sorts by start time, newest first; equal start times put the later-ingested call first.
        var cmp = b.StartedAt.CompareTo(a.StartedAt);
        return cmp != 0 ? cmp : b.Sequence.CompareTo(a.Sequence);
    }

    /// <summary>
    /// Holds one call's state while it is merged under the lock; only the snapshots from
    /// `ToImmutable` leave the view model.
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

        public string? Summary { get; set; }

        /// <summary>
        /// Creates a new item with texts localized by the `russian` flag passed in.
        /// </summary>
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
                Summary!,
                russian);
        }
    }
}
