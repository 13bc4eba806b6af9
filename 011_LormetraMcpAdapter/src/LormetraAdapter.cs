using System.Diagnostics;
using System.Text.Json;
using Lormetra.Mcp.Adapter.Diagnostics;
using Lormetra.Mcp.Adapter.Discovery;
using Lormetra.Mcp.Adapter.Dialogs;
using Lormetra.Mcp.Adapter.Routing;
using Lormetra.Mcp.Adapter.Screenshots;
using Lormetra.Mcp.Adapter.Timeline;
using Lormetra.Mcp.Adapter.UiRead;
using Lormetra.Mcp.Connect;
using Lormetra.Mcp.Logging;
using ActivityEvent = Lormetra.Mcp.Connect.ActivityEvent;

namespace Lormetra.Mcp.Adapter;

/// <summary>
/// The adapter's tool layer. <see cref="ListToolsAsync"/> returns the aggregated
/// tool list — the declarative core tools, the diagnostics tool and every discovered plugin's tools
/// — and <see cref="CallToolAsync"/> routes everything that is not its own single-instance tools
/// through <see cref="ToolRouter"/> against a freshly refreshed set of Revit plugins. A call that
/// has to close an incompatible plugin re-aggregates; the server then tells the client the list
/// changed.
/// </summary>
internal sealed class LormetraAdapter
{
    private const string AgentModeText =
        "Agent Mode is off in Revit. Ask the user to turn on Agent Mode with the Agent Mode button on the Revit ribbon (Lormetra tab), then try again.";

    private readonly PluginDirectory _directory;
    private readonly ToolRouter _router;
    private readonly McpLogger _log;
    private readonly ToolCache? _cache;
    private readonly AdapterDiagnostics? _diagnostics;
    private readonly ScreenshotService? _screenshots;
    private readonly TimelineService? _timeline;
    private readonly DialogService? _dialogs;
    private readonly RevitHealthService? _health;
    private readonly UiReadService? _uiRead;
    private readonly CallMetrics? _metrics;
    private readonly Func<bool> _isAgentModeOn;
    private readonly Func<string, bool> _isPluginEnabled;
    private readonly ActivityFeed? _activityFeed;
    private readonly Func<McpSettings> _readSettings;
    private readonly Func<DateTimeOffset> _now;
    private readonly object _lock = new();
    private IReadOnlyList<IPluginEndpoint> _lastPlugins = Array.Empty<IPluginEndpoint>();
    private string? _lastListed;

    public LormetraAdapter(PluginDirectory directory, ToolRouter router, McpLogger log,
        ToolCache? cache = null, AdapterDiagnostics? diagnostics = null,
        Func<bool>? isAgentModeOn = null, ScreenshotService? screenshots = null,
        TimelineService? timeline = null, DialogService? dialogs = null, RevitHealthService? health = null,
        UiReadService? uiRead = null, CallMetrics? metrics = null,
        Func<string, bool>? isPluginEnabled = null,
        ActivityFeed? activityFeed = null, Func<McpSettings>? readSettings = null,
        Func<DateTimeOffset>? now = null)
    {
        _metrics = metrics;
        _uiRead = uiRead;
        _health = health;
        _screenshots = screenshots;
        _timeline = timeline;
        _dialogs = dialogs;
        _directory = directory;
        _router = router;
        _log = log;
        _cache = cache;
        _diagnostics = diagnostics;
        // Agent Mode gates every call that physically touches Revit (own tools and plugin tools);
        // lormetra_diagnostics and lormetra_list_revit_instances stay callable even with Agent Mode off so
        // the upgrade flow keeps working.
        _isAgentModeOn = isAgentModeOn ?? (() => true);
        // By default every plugin counts as enabled, and Agent Mode counts as on, so no call is
        // refused unless a predicate is supplied.
        _isPluginEnabled = isPluginEnabled ?? (_ => true);
        _activityFeed = activityFeed;
        // Without a settings reader, McpSettings.Default decides whether calls are instrumented.
        _readSettings = readSettings ?? (() => McpSettings.Default);
        _now = now ?? (() => DateTimeOffset.Now);
    }

    /// <summary>
    /// Without a cache this is empty, so only the live plugins contribute tools and known names.
    /// </summary>
    private IReadOnlyList<CachedPlugin> Cached => _cache?.Plugins ?? Array.Empty<CachedPlugin>();

    public async Task<IReadOnlyList<JsonElement>> ListToolsAsync(CancellationToken cancellationToken)
    {
        // Listing refreshes the directory first, so the fingerprint stored below matches exactly
        // what the client was sent.
        var state = await RefreshAsync(cancellationToken).ConfigureAwait(false);
        var tools = ToolAggregator.Build(state.Plugins, Cached, _isPluginEnabled);
        lock (_lock)
        {
            _lastListed = Fingerprint(tools);
        }
        return tools;
    }

    public async Task<JsonElement> CallToolAsync(string name, JsonElement? arguments, CancellationToken cancellationToken)
    {
        // Timeline recording: every real tool call is captured with its sanitized args and
        // the served result; lormetra_timeline itself is not recorded so the timeline browse never
        // pollutes its own history.
        var isTimeline = name == "lormetra_timeline";
        // When the call is the timeline itself, or there is no timeline, this stays default; it is
        // then never passed to Record.
        var startedAt = !isTimeline && _timeline is not null ? _timeline.Now : default;
        // Update-notification feed: when the feed or the history is enabled, resolve which
        // Revit session will serve the call and record a "start" event before it runs.
        (int? ProcessId, string PluginId)? activityTarget = ResolveActivityIfEnabled(name, arguments);
        // A "N"-format Guid is 32 hex digits with no dashes; the first 12 are enough to pair a
        // "start" event with its "end" event. It stays null when the call is not instrumented, so
        // no events are written for it.
        var callId = activityTarget is null ? null : Guid.NewGuid().ToString("N")[..12];
        if (activityTarget is { } startTarget && callId is not null)
        {
            TryRecordActivity(new ActivityEvent
            {
                EventKind = "start",
                CallId = callId,
                Timestamp = _now(),
                RevitProcessId = startTarget.ProcessId,
                Tool = name,
                PluginId = startTarget.PluginId,
                Status = "running"
            });
        }

        var clock = Stopwatch.StartNew();
        var result = isTimeline ? CallTimeline(arguments) : await CallCoreAsync(name, arguments, cancellationToken).ConfigureAwait(false);
        // Only a literal JSON true counts as an error. A missing "isError" property, false, or a
        // string "true" all count as success.
        var isError = result.TryGetProperty("isError", out var flag) && flag.ValueKind == JsonValueKind.True;
        if (!isTimeline)
            _timeline?.Record(name, arguments, startedAt, clock.Elapsed, result);
        if (activityTarget is { } endTarget && callId is not null)
        {
            // Keep the target resolved before the call when it named a process; otherwise resolve
            // again, since the call may have started a session (e.g. a first-call launch).
            var end = endTarget.ProcessId is not null
                ? endTarget
                : _router.ResolveActivityTarget(LastPluginsSnapshot(), name, arguments);
            TryRecordActivity(new ActivityEvent
            {
                EventKind = "end",
                CallId = callId,
                Timestamp = _now(),
                RevitProcessId = end.ProcessId,
                Tool = name,
                PluginId = end.PluginId,
                Status = isError ? "error" : "ok",
                DurationMs = clock.ElapsedMilliseconds,
                Summary = Connect.ActivityText.Sanitize(FirstText(result), Connect.ActivityText.DefaultMaxLength)
            });
        }
        // Token telemetry: one aggregates-only in-memory record per served call — the
        // tool name, how long it took, whether it errored and how big the result was.
        _metrics?.Record(new CallRecord(DateTimeOffset.Now, name, clock.ElapsedMilliseconds,
            CallMetrics.BytesOf(result), isError));
        return result;
    }

    /// <summary>
    /// Resolves the target session for an instrumented tool call when, and only when, something
    /// will consume it — the activity feed (running + result lines) or the history (run record) —
    /// so that with notifications off and history off every other call stays exactly as fast as
    /// before. Returns null (= not instrumented) otherwise.
    /// </summary>
    private (int? ProcessId, string PluginId)? ResolveActivityIfEnabled(string name, JsonElement? arguments)
    {
        // Without a feed, no call is instrumented, whatever the settings say. The settings are
        // read on every call, so changes take effect without a restart.
        if (_activityFeed is null) return null;
        var settings = _readSettings();
        // Neither consumer set -> no instrumentation (cheapest path).
        if (!settings.HistoryEnabled && settings.ToastMode == McpToastMode.Off) return null;
        return _router.ResolveActivityTarget(LastPluginsSnapshot(), name, arguments);
    }

    private IReadOnlyList<IPluginEndpoint> LastPluginsSnapshot()
    {
        lock (_lock)
            return _lastPlugins;
    }

    /// <summary>
    /// Activity recording must never fail or alter the tool call. Any exception from the feed is
    /// logged as a warning and dropped.
    /// </summary>
    private void TryRecordActivity(ActivityEvent entry)
    {
        try
        {
            _activityFeed?.Append(entry);
        }
        catch (Exception ex)
        {
            _log.Warning("ActivityFeed", "Could not record activity event for {Tool}: {Message}", entry.Tool, ex.Message);
        }
    }

    /// <summary>
    /// Best-effort "what it did" for the history: the first text block of the served
    /// result — the Revit plugin's own answer text or the router's error text, both already
    /// short; the caller runs it through <see cref="Connect.ActivityText.Sanitize"/> anyway.
    /// Returns null when there is no text (screenshots are image blocks).
    /// </summary>
    private static string? FirstText(JsonElement result)
    {
        // A result without a "content" array, such as a bare error object, yields no summary
        // rather than throwing.
        if (!result.TryGetProperty("content", out var content) || content.ValueKind != JsonValueKind.Array)
            return null;
        foreach (var block in content.EnumerateArray())
        {
            // Non-object blocks and blocks whose "text" is not a string are skipped, so an
            // image-only result returns null.
            if (block.ValueKind == JsonValueKind.Object
                && block.TryGetProperty("text", out var text) && text.ValueKind == JsonValueKind.String)
                return text.GetString();
        }
        return null;
    }

    /// <summary>
    /// lormetra_timeline: same Agent Mode gate as the other online/revit tools; the
    /// query itself runs in the adapter (bounded file reads), not in Revit.
    /// </summary>
    private JsonElement CallTimeline(JsonElement? arguments)
    {
        // This is checked before anything else, so a refused timeline query is never timed. Like
        // every timeline call, it is also left out of the timeline itself.
        if (!_isAgentModeOn())
        {
            _log.Info("AgentModeOff", "Tool {Tool} refused: Agent Mode is off", "lormetra_timeline");
            return ToolRouter.ErrorResult(AgentModeText);
        }

        var watch = Stopwatch.StartNew();
        // A missing timeline service yields an error result rather than an exception, so the
        // caller still gets a well-formed reply.
        var result = _timeline is null
            ? ToolRouter.ErrorResult("The timeline is not available in this adapter.")
            : _timeline.Call(arguments);
        var isError = result.TryGetProperty("isError", out var flag) && flag.ValueKind == JsonValueKind.True;
        _log.Info("ToolCall", "Tool {Tool} finished in {Ms} ms, isError={IsError}",
            "lormetra_timeline", watch.ElapsedMilliseconds, isError);
        return result;
    }

    private async Task<JsonElement> CallCoreAsync(string name, JsonElement? arguments, CancellationToken cancellationToken)
    {
        // With Agent Mode off only lormetra_diagnostics and lormetra_list_revit_instances still work;
        // this also gates calls that would otherwise launch a new Revit session.
        if (name != "lormetra_diagnostics" && name != "lormetra_list_revit_instances" && !_isAgentModeOn())
        {
            _log.Info("AgentModeOff", "Tool {Tool} refused: Agent Mode is off", name);
            return ToolRouter.ErrorResult(AgentModeText);
        }
        // The dialog tools are the only ones that carry out arbitrary button clicks in Revit
        // windows, so their choices reach the log; they are adapter-only single-
        // instance tools, so they bypass the plugin directory refresh.
        if (name is "lormetra_dialogs" or "lormetra_dialog_click")
        {
            var dialogWatch = Stopwatch.StartNew();
            // The dialog, UI-read and screenshot branches return before RefreshAsync. They
            // therefore neither update _lastPlugins nor the cache.
            var dialogResult = _dialogs is null
                ? ToolRouter.ErrorResult("The dialog tools are not available in this adapter.")
                : name == "lormetra_dialogs"
                    ? await _dialogs.ListAsync(arguments, cancellationToken).ConfigureAwait(false)
                    : await _dialogs.ClickAsync(arguments, cancellationToken).ConfigureAwait(false);
            var dialogError = dialogResult.TryGetProperty("isError", out var dialogErrorFlag)
                              && dialogErrorFlag.ValueKind == JsonValueKind.True;
            _log.Info("ToolCall", "Tool {Tool} finished in {Ms} ms, isError={IsError}", name, dialogWatch.ElapsedMilliseconds, dialogError);
            return dialogResult;
        }
        // lormetra_ui_read also uses its own read-back connection and shows the control summary in
        // the log, so it bypasses the plugin directory refresh too.
        if (name == "lormetra_ui_read")
        {
            var uiWatch = Stopwatch.StartNew();
            var uiResult = _uiRead is null
                ? ToolRouter.ErrorResult("Reading windows is not available in this adapter.")
                : await _uiRead.CallAsync(arguments, cancellationToken).ConfigureAwait(false);
            var uiError = uiResult.TryGetProperty("isError", out var uiErrorFlag)
                          && uiErrorFlag.ValueKind == JsonValueKind.True;
            _log.Info("ToolCall", "Tool {Tool} finished in {Ms} ms, isError={IsError}", name, uiWatch.ElapsedMilliseconds, uiError);
            return uiResult;
        }
        // Screenshots bypass the plugin directory refresh as well: they capture via their own
        // read-back connection (ExternalEvent in Revit) and do not need a routed Revit plugin.
        if (name == "lormetra_screenshot")
        {
            var shotWatch = Stopwatch.StartNew();
            var shotResult = _screenshots is null
                ? ToolRouter.ErrorResult("Screenshots are not available in this adapter.")
                : await _screenshots.CallAsync(arguments, cancellationToken).ConfigureAwait(false);
            var shotError = shotResult.TryGetProperty("isError", out var shotErrorFlag)
                            && shotErrorFlag.ValueKind == JsonValueKind.True;
            _log.Info("ToolCall", "Tool {Tool} finished in {Ms} ms, isError={IsError}", name, shotWatch.ElapsedMilliseconds, shotError);
            return shotResult;
        }
        var state = await RefreshAsync(cancellationToken).ConfigureAwait(false);
        var watch = Stopwatch.StartNew();

        JsonElement result;
        // When no diagnostics service is present, lormetra_diagnostics is not answered here; it
        // falls through to the router like any plugin tool.
        if (name == "lormetra_diagnostics" && _diagnostics is not null)
        {
            // The health probe is skipped, and passed as null, when no health service exists. It
            // receives the current Agent Mode state, because diagnostics runs even while Agent
            // Mode is off.
            var health = _health is null ? null : await _health.ProbeAsync(state, _isAgentModeOn(), cancellationToken).ConfigureAwait(false);
            result = _diagnostics.Build(state, Cached, health);
        }
        else
        {
            // The known tool names come from the cache, which was already updated by RefreshAsync
            // above. GetProperty throws if a cached tool has no "name"; the ! assumes the name is
            // a string. Matching is ordinal, so names are case-sensitive.
            var knownTools = Cached.SelectMany(p => p.Tools).Select(t => t.GetProperty("name").GetString()!).ToHashSet(StringComparer.Ordinal);
            result = await _router.CallAsync(state, knownTools, name, arguments, cancellationToken).ConfigureAwait(false);
        }

        var isError = result.TryGetProperty("isError", out var flag) && flag.ValueKind == JsonValueKind.True;
        _log.Info("ToolCall", "Tool {Tool} finished in {Ms} ms, isError={IsError}", name, watch.ElapsedMilliseconds, isError);
        // The timeline is recorded one level out, in CallToolAsync, where the activity feed
        // already times the same call — so a call is recorded exactly once either way.
        return result;
    }

    /// <summary>
    /// True when the aggregated list changed since the last <c>tools/list</c> — the server uses
    /// this to emit <c>tools/list_changed</c> after the active Revit session disappears.
    /// </summary>
    public async Task<bool> ToolsChangedSinceLastListAsync(CancellationToken cancellationToken)
    {
        var state = await RefreshAsync(cancellationToken).ConfigureAwait(false);
        var tools = ToolAggregator.Build(state.Plugins, Cached, _isPluginEnabled);
        var fingerprint = Fingerprint(tools);
        lock (_lock)
        {
            // Before the first tools/list, _lastListed is null, so this never reports a change and
            // does not store the fingerprint. Only ListToolsAsync sets the baseline. After that, a
            // detected change becomes the new baseline, so the same change is reported once.
            if (_lastListed is null || fingerprint == _lastListed) return false;
            _lastListed = fingerprint;
            return true;
        }
    }

    /// <summary>
    /// Every route that needs plugins goes through here. This keeps the snapshot used for activity
    /// resolution and the cache in step with the directory.
    /// </summary>
    private async Task<DirectoryState> RefreshAsync(CancellationToken cancellationToken)
    {
        var state = await _directory.RefreshAsync(cancellationToken).ConfigureAwait(false);
        lock (_lock)
        {
            // The whole list reference is swapped under the lock, so LastPluginsSnapshot returns
            // either the old list or the new one, never a mix.
            _lastPlugins = state.Plugins;
        }
        // The cache is updated outside the lock. Cached therefore reflects this refresh before the
        // tool list is built or the call is routed.
        _cache?.Update(state.Plugins);
        return state;
    }

    /// <summary>
    /// The fingerprint is order-sensitive and compares raw JSON text. For two tools {"name":"a"}
    /// and {"name":"b"}, the result is "{\"name\":\"a\"}\n{\"name\":\"b\"}". The same tools in
    /// another order, or with different whitespace, count as a change.
    /// </summary>
    private static string Fingerprint(IEnumerable<JsonElement> tools)
        => string.Join("\n", tools.Select(t => t.GetRawText()));
}
