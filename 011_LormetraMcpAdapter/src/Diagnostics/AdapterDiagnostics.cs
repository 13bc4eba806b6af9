/*
 * Builds the diagnostics tool result that explains which Revit processes and plugin channels are
 * visible to the adapter. Process IDs are gathered from four sources: running Revit processes,
 * connected plugins, pipe failures and health records. Each ID gets one JSON entry and a set of
 * plain-language findings. Offline cached plugins, slow calls and a log tail are added after that.
 * The findings and entries go into a result object that carries both a text report and
 * structuredContent. The constructor injects callbacks for the clock, Agent Mode and per-plugin
 * enablement, and Build reads them on every call, so each report reflects the current state.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lormetra.Mcp.Adapter.Discovery;
using Lormetra.Mcp.Adapter.Routing;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Adapter.Diagnostics;

/// <summary>
/// The one honest answer to "why can't the agent see the Revit model": what is running, what answered
/// on each channel, which plugin versions are known, and what the logs last said.
/// </summary>
internal sealed class AdapterDiagnostics
{
    private readonly IRevitProcesses _revits;
    private readonly string _logDirectory;
    private readonly string _cacheFile;
    /// <summary>
    /// These callbacks are invoked during each Build rather than captured once, so a changed
    /// setting shows up in the next report.
    /// </summary>
    private readonly Func<DateTimeOffset> _now;
    private readonly Func<bool> _isAgentModeOn;
    private readonly Func<string, bool> _isPluginEnabled;
    /// <summary>
    /// Optional; when null, Build adds no slow-call finding and no "calls" section.
    /// </summary>
    private readonly CallMetrics? _metrics;

    public AdapterDiagnostics(IRevitProcesses revits, string logDirectory, string cacheFile,
        Func<DateTimeOffset> now, Func<bool>? isAgentModeOn = null, CallMetrics? metrics = null,
        Func<string, bool>? isPluginEnabled = null)
    {
        _metrics = metrics;
        _revits = revits;
        _logDirectory = logDirectory;
        _cacheFile = cacheFile;
        _now = now;
        // A missing callback counts as "on", so by default Build never adds the Agent Mode finding
        // and every plugin reports enabled.
        _isAgentModeOn = isAgentModeOn ?? (() => true);
        _isPluginEnabled = isPluginEnabled ?? (_ => true);
    }

    /// <summary>The structured payload and the matching text report, ready to return as a tool result.</summary>
    public JsonElement Build(DirectoryState state, IReadOnlyList<CachedPlugin> cached, IReadOnlyList<RevitHealth>? health = null)
    {
        // A null health list is treated as empty, so the lookups below need no null checks.
        health ??= [];
        IReadOnlyList<int> running = _revits.Running();
        // Taking the union of all sources lets a process appear even when it is absent from the
        // running list, and isRevitProcess records that. Example: running [4120] plus a failure at
        // 3900 gives [3900, 4120], sorted so the output order is stable.
        int[] processIds = running
            .Concat(state.Plugins.Select(p => p.Info.ProcessId))
            .Concat(state.Failures.Select(f => f.Pipe.ProcessId))
            .Concat(health.Select(h => h.ProcessId))
            .Distinct().OrderBy(id => id).ToArray();
        // Gone processes suppress the "no channel found" finding and feed the final "not running"
        // check.
        HashSet<int> goneProcessIds = health.Where(h => h.State == RevitState.Gone).Select(h => h.ProcessId).ToHashSet();

        var findings = new List<string>();
        bool agentMode = _isAgentModeOn();
        // This finding is added first, so it leads the text report.
        if (!agentMode)
        {
            findings.Add(
                "Agent Mode is off in Revit. The plugin tools refuse every call until the user turns on "
                + "Agent Mode with the Agent Mode button on the Revit ribbon (Lormetra tab).");
        }

        var revitArray = new JsonArray();

        foreach (int processId in processIds)
        {
            // Plugins are ordered by ordinal ID so entries and the "connected plugins" sentence
            // are deterministic.
            IPluginEndpoint[] plugins = state.Plugins.Where(p => p.Info.ProcessId == processId)
                .OrderBy(p => p.Info.PluginId, StringComparer.Ordinal).ToArray();
            PipeFailure[] failures = state.Failures.Where(f => f.Pipe.ProcessId == processId).ToArray();
            // The Revit version is the first non-null version any plugin of this process reports,
            // and stays null when none does.
            string? revitVersion = plugins.Select(p => p.Info.RevitVersion).FirstOrDefault(v => v != null);
            RevitHealth? revitHealth = health.FirstOrDefault(h => h.ProcessId == processId);

            var entry = new JsonObject
            {
                ["processId"] = processId,
                ["revitVersion"] = revitVersion,
                ["isRevitProcess"] = running.Contains(processId),
                ["plugins"] = new JsonArray(plugins.Select(p => (JsonNode)new JsonObject
                {
                    ["pluginId"] = p.Info.PluginId,
                    ["pluginName"] = p.Info.PluginName,
                    ["pluginVersion"] = p.Info.PluginVersion,
                    ["lormetraMcpVersion"] = p.Info.LormetraMcpVersion,
                    ["tools"] = p.Tools.Count,
                    ["enabled"] = _isPluginEnabled(p.Info.PluginId),
                }).ToArray()),
                ["failures"] = new JsonArray(failures.Select(f => (JsonNode)new JsonObject
                {
                    ["pluginId"] = f.Pipe.PluginId,
                    ["kind"] = f.Kind.ToString(),
                    ["message"] = f.Message,
                }).ToArray()),
            };
            // The health key exists only for processes that have a health record.
            if (revitHealth != null) entry["health"] = HealthJson(revitHealth);
            revitArray.Add(entry);

            if (plugins.Length > 0)
            {
                // Example: "Revit 4120 (2025): connected plugins a 1.2 (Lormetra.Mcp 0.5.0)." The
                // version in brackets is left out when unknown.
                findings.Add($"Revit {processId}{(revitVersion == null ? "" : $" ({revitVersion})")}: connected plugins "
                             + string.Join(", ", plugins.Select(p =>
                                 $"{p.Info.PluginId} {p.Info.PluginVersion} (Lormetra.Mcp {p.Info.LormetraMcpVersion})")) + ".");
                // Disabled plugins still appear in the connected list above, and each also gets
                // its own finding.
                foreach (IPluginEndpoint disabled in plugins.Where(p => !_isPluginEnabled(p.Info.PluginId)))
                    findings.Add($"Plugin {disabled.Info.PluginId} in Revit {processId} is disabled for AI agents in Lormetra Settings.");
            }
            // Matches only a non-null record whose state is anything other than Running.
            if (revitHealth is { State: not RevitState.Running } unhealthy)
            {
                string? showstopper = ExplainHealth(unhealthy);
                if (showstopper != null) findings.Add(showstopper);
            }
            findings.AddRange(failures.Select(Explain));
            // The generic "no channel" hint is emitted only when nothing else explains the
            // process: no plugins, no failures, and not known to be gone.
            if (plugins.Length == 0 && failures.Length == 0 && !goneProcessIds.Contains(processId))
            {
                findings.Add(
                    $"Revit {processId} is running, but no Lormetra plugin channel was found in it: it may still be starting, "
                    + "the plugin may not be installed for this Revit version, or it is an older version without AI support. "
                    + $"Plugin log files for this process are named <plugin>-{processId}-<date>.log in {_logDirectory}.");
            }
        }

        // All returns true on an empty list, so this message also appears when no process ID was
        // found at all, not only when every known process is gone.
        if (processIds.All(goneProcessIds.Contains)) findings.Add("Revit with Lormetra plugins is not running. Ask the user to start Revit and open a model.");

        // Cached plugins are matched against live IDs ordinally, so IDs that differ only in case
        // count as different plugins.
        var livePlugins = state.Plugins.Select(p => p.Info.PluginId).ToHashSet(StringComparer.Ordinal);
        CachedPlugin[] offline = cached.Where(c => !livePlugins.Contains(c.PluginId)).ToArray();
        if (offline.Length > 0)
        {
            findings.Add("Known from earlier sessions but not running now: " + string.Join(", ",
                offline.Select(c => $"{c.PluginId} {c.PluginVersion} (last seen {c.LastSeen.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)})")) + ".");
        }

        // At most five slow calls are requested. Without metrics this stays empty, and the same
        // list feeds both the finding and the structured "slow" array.
        IReadOnlyList<CallRecord> slow = _metrics?.SlowCalls(5) ?? [];
        if (slow.Count > 0)
            findings.Add("Slow tool calls in this session (newest first): " + string.Join("; ", slow.Select(CallMetrics.Describe)) + ".");

        // The log tail is read using the injected clock's current time and a count of 20, and
        // feeds both the structured payload and the text report.
        IReadOnlyList<string> logTail = LogTail.Read(_logDirectory, _now(), 20);

        var structured = new JsonObject
        {
            ["adapter"] = new JsonObject
            {
                ["version"] = McpVersion.Product,
                ["protocolVersions"] = new JsonArray(McpVersion.SupportedProtocolVersions.Select(v => (JsonNode)v).ToArray()),
                ["processId"] = Environment.ProcessId,
                ["logDirectory"] = _logDirectory,
                ["cacheFile"] = _cacheFile,
                ["agentMode"] = agentMode,
            },
            ["revit"] = revitArray,
            ["cachedPlugins"] = new JsonArray(cached.Select(c => (JsonNode)new JsonObject
            {
                ["pluginId"] = c.PluginId,
                ["pluginVersion"] = c.PluginVersion,
                ["lormetraMcpVersion"] = c.LormetraMcpVersion,
                ["lastSeen"] = c.LastSeen.ToString("O", CultureInfo.InvariantCulture),
                ["tools"] = c.Tools.Count,
                ["running"] = livePlugins.Contains(c.PluginId),
            }).ToArray()),
            ["findings"] = new JsonArray(findings.Select(f => (JsonNode)f).ToArray()),
            ["recentLogLines"] = new JsonArray(logTail.Select(l => (JsonNode)l).ToArray()),
        };

        if (_metrics != null)
        {
            structured["calls"] = new JsonObject
            {
                ["total"] = _metrics.Total,
                ["slowThresholdMs"] = (int)_metrics.SlowThreshold.TotalMilliseconds,
                ["slow"] = new JsonArray(slow.Select(c => (JsonNode)new JsonObject
                {
                    ["at"] = c.At.ToString("O", CultureInfo.InvariantCulture),
                    ["tool"] = c.Tool,
                    ["ms"] = c.Ms,
                    ["bytes"] = c.Bytes,
                    ["isError"] = c.IsError,
                }).ToArray()),
            };
        }

        // The text report puts one finding per line, then the adapter version line, then any log
        // lines under their own header.
        var text = new StringBuilder();
        text.AppendJoin('\n', findings);
        text.Append("\nLormetra.Mcp.Adapter ").Append(McpVersion.Product).Append(", protocol ")
            .Append(string.Join(", ", McpVersion.SupportedProtocolVersions)).Append(". Log folder: ")
            .Append(_logDirectory).Append('.');
        if (logTail.Count > 0)
            text.Append("\nRecent warnings and errors:\n").AppendJoin('\n', logTail);

        var result = new JsonObject
        {
            ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = text.ToString() }),
            ["structuredContent"] = structured,
            ["isError"] = false,
        };
        using JsonDocument document = JsonDocument.Parse(result.ToJsonString());
        return document.RootElement.Clone();
    }

    //The structured health entry: state, the reason note, when the watch saw the clock start, live resource
    //snapshots, and after the fact the gone fields and this session's journal.
    private static JsonObject HealthJson(RevitHealth health) => new()
    {
        ["state"] = char.ToLowerInvariant(health.State.ToString()[0]) + health.State.ToString()[1..],
        ["reason"] = health.Reason,
        ["startedAt"] = health.StartedAt?.ToString("O", CultureInfo.InvariantCulture),
        ["workingSetMb"] = health.WorkingSetBytes is { } bytes ? (int)(bytes / 1048576) : null,
        ["handles"] = health.Handles,
        ["dialogs"] = new JsonArray(health.Dialogs.Select(d => (JsonNode)d).ToArray()),
        ["goneAt"] = health.GoneAt?.ToString("O", CultureInfo.InvariantCulture),
        ["journalPath"] = health.JournalPath,
        ["journalLines"] = new JsonArray(health.JournalLines.Select(l => (JsonNode)l).ToArray()),
    };

    private static string? ExplainHealth(RevitHealth health)
    {
        // Build only calls this for non-running states, but the guard keeps the helper correct on
        // its own.
        if (health.State == RevitState.Running) return null;
        // States other than Gone and Running are reported with just their reason text.
        if (health.State != RevitState.Gone) return $"Revit {health.ProcessId}: {health.Reason}";
        string line = $"Revit {health.ProcessId} is gone: {health.Reason}";
        // Journal details are added only for gone processes that have a journal path, and the
        // suspicious lines are joined with " | " to keep the finding on one line.
        if (health.JournalPath != null)
        {
            line += $" The latest Revit journal is {health.JournalPath}.";
            if (health.JournalLines.Count > 0)
                line += " Suspicious lines at its end: " + string.Join(" | ", health.JournalLines) + ".";
        }
        return line;
    }

    /// <summary>
    /// Maps each failure kind to its message. The discard arm covers every other kind with the
    /// no-answer text plus the raw failure message.
    /// </summary>
    private static string Explain(PipeFailure failure) => failure.Kind switch
    {
        PipeFailureKind.AccessDenied => ErrorTexts.AccessDenied(failure.Pipe.ProcessId),
        PipeFailureKind.IncompatibleProtocol => ErrorTexts.IncompatibleProtocol(failure.Pipe.PluginId, failure.Pipe.ProcessId)
                                                + " Details: " + failure.Message,
        PipeFailureKind.Refused => ErrorTexts.Refused(failure.Pipe.PluginId, failure.Pipe.ProcessId, failure.Message),
        _ => ErrorTexts.PipeNoAnswer(failure.Pipe.ProcessId) + " Details: " + failure.Message,
    };
}
