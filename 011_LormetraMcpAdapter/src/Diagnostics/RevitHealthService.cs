using Lormetra.Mcp.Adapter.Discovery;
using Lormetra.Mcp.Adapter.Screenshots;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Adapter.Diagnostics;

/// <summary>How one Revit process is doing, as lormetra_diagnostics reports it.</summary>
internal sealed record RevitHealth(
    int ProcessId,
    RevitState State,
    string Reason,
    DateTimeOffset? StartedAt,
    long? WorkingSetBytes,
    int? Handles,
    IReadOnlyList<string> Dialogs,
    DateTimeOffset? GoneAt,
    string? JournalPath,
    IReadOnlyList<string> JournalLines);

/// <summary>
/// Looks at every Revit the adapter knows of through the operating system: is the process still
/// there, does its window answer, is a dialog in front of it. A Revit that went away is reported
/// as gone for <see cref="HealthLimits.GoneKeep"/>.
/// </summary>
internal sealed class RevitHealthService
{
    private readonly IRevitProbe _probe;
    private readonly HealthLimits _limits;
    private readonly Func<DateTimeOffset> _now;
    private readonly McpLogger _log;
    private readonly Dictionary<int, RevitHealth> _known = new();
    private readonly object _lock = new();

    public RevitHealthService(IRevitProbe probe, HealthLimits limits, Func<DateTimeOffset> now, McpLogger log)
    {
        _probe = probe;
        _limits = limits;
        _now = now;
        _log = log;
    }

    /// <summary>
    /// One health entry per process of a plugin, a failed pipe or an earlier probe. Agent Mode does
    /// not matter here: the operating system is asked, never Revit itself.
    /// </summary>
    public Task<IReadOnlyList<RevitHealth>> ProbeAsync(DirectoryState state, bool agentMode, CancellationToken cancellationToken) =>
        Task.Run<IReadOnlyList<RevitHealth>>(() =>
        {
            lock (_lock)
            {
                var now = _now();
                var processIds = state.Plugins.Select(p => p.Info.ProcessId)
                    .Concat(state.Failures.Select(f => f.Pipe.ProcessId))
                    .Concat(_known.Keys).Distinct().Order().ToArray();
                foreach (var processId in processIds)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var health = Probe(processId, now);
                    // A gone process keeps its first goneAt; after the keep window it is forgotten.
                    if (health.State == RevitState.Gone && _known.TryGetValue(processId, out var earlier))
                        health = earlier.State == RevitState.Gone ? earlier : health;
                    if (health.GoneAt is { } goneAt && now - goneAt > _limits.GoneKeep) _known.Remove(processId);
                    else _known[processId] = health;
                }
                return [.. _known.Values.OrderBy(h => h.ProcessId)];
            }
        }, cancellationToken);

    private RevitHealth Probe(int processId, DateTimeOffset now)
    {
        RevitProcessInfo process;
        try
        {
            process = _probe.Inspect(processId);
        }
        catch (ArgumentException)
        {
            return new RevitHealth(processId, RevitState.Gone, "the process has ended (closed or crashed).",
                null, null, null, [], now, null, []);
        }

        IReadOnlyList<ScreenWindow> windows;
        try
        {
            windows = _probe.Windows(processId);
        }
        catch (Exception error)
        {
            // The window check is an operating-system service; where it cannot run the process
            // facts still stand.
            _log.Warning("HealthProbeFailed", "Windows of Revit {Pid} could not be read: {Error}", processId, error.Message);
            return new RevitHealth(processId, RevitState.Running, "its windows could not be read: " + error.Message,
                process.StartedAt, process.WorkingSetBytes, process.Handles, [], null, null, []);
        }

        var main = WindowSelector.MainOf(windows);
        var dialogs = windows.Where(w => w.Handle != main?.Handle && !w.IsCloaked).Select(w => w.Title)
            .Take(_limits.MaxDialogTitles).ToArray();
        var (state, reason) = windows.Any(w => _probe.IsHung(w.Handle))
            ? (RevitState.NotResponding, "Revit is not responding (Windows marks its window as hung).")
            : dialogs.Length > 0
                ? (RevitState.ModalDialog, "a dialog is open in Revit and may block it: " + string.Join(", ", dialogs.Select(d => $"'{d}'")) + ". Use lormetra_dialogs to see it.")
                : (RevitState.Running, "Revit is running.");
        return new RevitHealth(processId, state, reason, process.StartedAt, process.WorkingSetBytes, process.Handles,
            dialogs, null, null, []);
    }
}
