using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Adapter.Discovery;

/// <summary>
/// The adapter’s current view of the plugins: which of the announced pipes answer, connected and versions
/// compatible. The agent pulls its picture from here.
///
/// <para><b>The pipe is not an endpoint.</b> A pipe may still be announced after its plugin has stopped
/// answering. The directory goes by what connects, not by what is announced — otherwise the adapter
/// would keep waiting out a timeout for a Revit that is already closed.</para>
/// </summary>
internal sealed class PluginDirectory : System.IAsyncDisposable
{
    private readonly System.Func<System.Collections.Generic.IEnumerable<string>> _listPipes;
    private readonly System.Func<System.Collections.Generic.IReadOnlySet<int>> _pluginProcesses;
    private readonly McpLogger _log;
    private readonly System.TimeSpan _connectTimeout;
    private readonly System.Threading.SemaphoreSlim _refresh = new(1, 1);
    private readonly System.Collections.Generic.Dictionary<string, PluginConnection> _connections = new(System.StringComparer.Ordinal);
    private readonly System.Collections.Generic.Dictionary<string, PipeFailure> _failures = new(System.StringComparer.Ordinal);
    private readonly System.Collections.Generic.Dictionary<string, bool> _inPluginProcess = new(System.StringComparer.Ordinal);

    public PluginDirectory(
        System.Func<System.Collections.Generic.IEnumerable<string>> listPipes,
        System.Func<System.Collections.Generic.IReadOnlySet<int>> pluginProcesses,
        McpLogger log,
        System.TimeSpan connectTimeout)
    {
        _listPipes = listPipes;
        _pluginProcesses = pluginProcesses;
        _log = log;
        _connectTimeout = connectTimeout;
    }

    public async System.Threading.Tasks.Task<DirectoryState> RefreshAsync(System.Threading.CancellationToken cancellationToken)
    {
        // One refresh at a time. Several requests arrive together and each of them needs the same view —
        // they must not each of them open their own probe.
        await _refresh.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Pipes are keyed by name with ordinal comparison, so names differing only in case
            // count as separate pipes. A duplicate name from the parse makes ToDictionary throw.
            var pipes = PipeCatalog.Parse(_listPipes()).ToDictionary(p => p.PipeName, StringComparer.Ordinal);
            var changed = false;

            // A connection whose pipe is gone, or whose endpoint read a miss — this Revit has closed or crashed.
            foreach (var (name, connection) in _connections.ToArray())
                if (!pipes.ContainsKey(name) || !connection.IsAlive)
                {
                    _connections.Remove(name);
                    changed = true;
                    _log.Info("PluginLost", "{Plugin} in Revit {Pid} is gone", connection.Info.PluginId, connection.Info.ProcessId);
                    // The connection is removed from the dictionary before it is disposed, so a
                    // dispose that throws does not leave a dead connection listed.
                    await connection.DisposeAsync().ConfigureAwait(false);
                }

            // A pipe that has vanished is no longer worth reporting either.
            foreach (var name in _failures.Keys.Where(name => !pipes.ContainsKey(name)).ToArray())
                _failures.Remove(name);

            // Nor is what was learned about its process: should the name come back, it is asked again
            // rather than trusted.
            foreach (var name in _inPluginProcess.Keys.Where(name => !pipes.ContainsKey(name)).ToArray())
                _inPluginProcess.Remove(name);

            // Whatever we are not talking to, runs in a plugin process and has not been refused gets knocked on.
            // The processes are checked first: a pipe that is not in a plugin process gets no connection at all,
            // so the Revits we actually have are not waiting behind an endpoint serving something else.
            CheckProcesses(pipes.Values);

            // The filter runs once before any probe starts, and every probe runs at the same time,
            // so one slow pipe costs about one connect timeout rather than one for each pipe.
            var probed = await System.Threading.Tasks.Task.WhenAll(pipes.Values
                .Where(p => _inPluginProcess[p.PipeName] && !_connections.ContainsKey(p.PipeName) && !IsRefused(p.PipeName))
                .ToArray()
                .Select(p => TryConnectAsync(p, cancellationToken))).ConfigureAwait(false);
            // The probes are merged only after all of them have finished, so the dictionaries are
            // only ever written from this one path while the semaphore is held.
            foreach (var (pipe, connection, failure) in probed)
                if (connection is not null)
                {
                    _connections[pipe.PipeName] = connection;
                    _failures.Remove(pipe.PipeName);
                    changed = true;
                }
                else
                    _failures[pipe.PipeName] = failure!;

            // Endpoints and failures are sorted by process id and then plugin id, so repeated
            // refreshes return the same order.
            return new DirectoryState(
                _connections.Values.OrderBy(c => c.Info.ProcessId).ThenBy(c => c.Info.PluginId, System.StringComparer.Ordinal).ToArray<IPluginEndpoint>(),
                changed,
                _failures.Values.OrderBy(f => f.Pipe.ProcessId).ThenBy(f => f.Pipe.PluginId, System.StringComparer.Ordinal).ToArray());
        }
        finally
        {
            _refresh.Release();
        }
    }

    /// <summary>
    /// Asks for the process behind every pipe that does not have one yet — and remembers. Keeping the
    /// answer is the whole point: refreshing again for every tool call should cost nothing.
    /// </summary>
    private void CheckProcesses(System.Collections.Generic.IEnumerable<PluginPipe> pipes)
    {
        var unknown = pipes.Where(p => !_inPluginProcess.ContainsKey(p.PipeName)).ToArray();
        if (unknown.Length == 0)
            return;

        // The process table is read at most once per refresh, and only when some pipe has not been
        // classified yet.
        var running = _pluginProcesses();
        foreach (var pipe in unknown)
        {
            // A process id that has been reused still counts if a plugin process holds it now. The
            // answer is kept until the pipe name vanishes.
            var isPluginProcess = running.Contains(pipe.ProcessId);
            _inPluginProcess[pipe.PipeName] = isPluginProcess;
            if (!isPluginProcess)
                _log.Debug("PipeIgnored", "{Pipe}: process {Pid} is not Revit, the pipe is ignored", pipe.PipeName, pipe.ProcessId);
        }
    }

    /// <summary>
    /// Do not bother asking again: the plugin answers, but it is not compatible, and the user is already
    /// being told why. Connect errors stay cheap and are asked again.
    /// </summary>
    private bool IsRefused(string pipeName) =>
        _failures.TryGetValue(pipeName, out var failure)
        && failure.Kind is PipeFailureKind.IncompatibleProtocol or PipeFailureKind.IncompatibleVersion;

    private async System.Threading.Tasks.Task<(PluginPipe Pipe, PluginConnection? Connection, PipeFailure? Failure)> TryConnectAsync(
        PluginPipe pipe, System.Threading.CancellationToken cancellationToken)
    {
        try
        {
            var connection = await PluginConnection.ConnectAsync(pipe, _connectTimeout, cancellationToken).ConfigureAwait(false);
            var info = connection.Info;
            _log.Info("PluginFound", "{Plugin} {Version} in Revit {Revit} ({Pid}), Lormetra.Mcp {LormetraMcp}, {Tools} tools",
                info.PluginId, info.PluginVersion, info.RevitVersion, info.ProcessId, info.LormetraMcpVersion, connection.Tools.Count);
            return (pipe, connection, null);
        }
        catch (PluginRejectedException ex)
        {
            _log.Warning("PluginRejected", "{Pipe}: {Reason}", pipe.PipeName, ex.Message);
            return (pipe, null, new PipeFailure(pipe,
                ex.IncompatibleProtocol ? PipeFailureKind.IncompatibleProtocol : PipeFailureKind.IncompatibleVersion, ex.Message));
        }
        catch (System.UnauthorizedAccessException ex)
        {
            // Not our session / not the same user — not our server, but logged only once
            // (otherwise it is noise at every request).
            if (!_failures.ContainsKey(pipe.PipeName))
                _log.Warning("PluginAccessDenied", "{Pipe}: {Reason}", pipe.PipeName, ex.Message);
            return (pipe, null, new PipeFailure(pipe, PipeFailureKind.AccessDenied, ex.Message));
        }
        catch (System.Exception ex) when (ex is System.TimeoutException or System.IO.IOException)
        {
            // Not our pipe, a stale remainder, a half-started plugin: probe by probe the debug level is enough.
            _log.Debug("PluginUnavailable", "{Pipe}: {Reason}", pipe.PipeName, ex.Message);
            return (pipe, null, new PipeFailure(pipe, PipeFailureKind.NoAnswer, ex.Message));
        }
    }

    /// <summary>
    /// Only the live connections are disposed. The semaphore and the recorded failures are left as
    /// they are.
    /// </summary>
    public async System.Threading.Tasks.ValueTask DisposeAsync()
    {
        foreach (var connection in _connections.Values)
            await connection.DisposeAsync().ConfigureAwait(false);
        _connections.Clear();
    }
}
