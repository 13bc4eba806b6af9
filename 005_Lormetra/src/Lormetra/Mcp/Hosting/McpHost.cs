using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lormetra.Mcp.Logging;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Testing;
using Lormetra.Mcp.Tools;
using Lormetra.Mcp.Transport;

namespace Lormetra.Mcp.Hosting
{
    /// <summary>
    /// The plugin's MCP server: one named pipe, many connections.
    /// 
    /// Connections run on thread-pool threads and reach Revit only through
    /// <see cref="McpJobQueue"/>.
    /// </summary>
    public sealed partial class McpHost : IDisposable
    {
        /// <summary>
        /// Created, Running and Stopped only move forward: a stopped host never runs again, and
        /// every setup call requires Created.
        /// </summary>
        private enum State { Created, Running, Stopped }

        /// <summary>
        /// Whole budget for the waits of one Stop(), shared by the drain and close waits rather
        /// than given to each.
        /// </summary>
        private const int StopWaitMs = 2000;

        private readonly string _pluginId;
        private readonly McpToolRegistry _registry;
        private readonly bool _allowDevelopmentTools;
        private readonly McpJobQueue _queue;
        private readonly McpLogger _log;
        private readonly ProtocolHandler _handler;
        private readonly int _processId;
        private SnapshotStore _snapshots;
        private readonly object _lock = new object();
        /// <summary>
        /// Guarded by _lock; entries are removed by each connection task's continuation, so Stop()
        /// copies the values under the lock before waiting on them.
        /// </summary>
        private readonly Dictionary<int, (McpConnection Connection, Task Task)> _connections =
            new Dictionary<int, (McpConnection, Task)>();
        private readonly List<Action> _started = new List<Action>();
        private readonly List<Action> _stopped = new List<Action>();
        private PipeServer _server;
        private State _state = State.Created;
        private int _nextConnectionId;

        /// <param name="dispatcher">
        /// Runs queued work on the Revit main thread; its work must call
        /// <i>McpJobQueue.RunPending</i>. Required.
        /// </param>
        public McpHost(McpHostOptions options, IMcpDispatcher dispatcher)
        {
            if (options == null) throw new ArgumentNullException("options");
            if (dispatcher == null) throw new ArgumentNullException("dispatcher");

            _pluginId = options.PluginId;
            _processId = options.ProcessId;
            PipeName = PipeNames.For(options.PluginId, options.ProcessId);
            _log = new McpLogger(options.Log,
                McpFileLog.ForPlugin(options.LogDirectory ?? McpFileLog.DefaultDirectory,
                    options.PluginId, options.ProcessId, () => DateTimeOffset.Now));
            _allowDevelopmentTools = options.AllowDevelopmentTools;
            _registry = new McpToolRegistry(options.PluginId, options.AllowDevelopmentTools);
            _queue = new McpJobQueue(dispatcher);
            _handler = new ProtocolHandler(options, _registry, _queue, _log);
        }

        /// <summary>The pipe name this plugin-process answers on.</summary>
        public string PipeName { get; }

        /// <summary>True between a successful <see cref="Start"/> and <see cref="Stop"/>.</summary>
        public bool IsRunning { get { lock (_lock) return _state == State.Running; } }

        /// <summary>
        /// Registers a tool; development tools the registry refuses are
        /// skipped with a debug log entry. Only before <see cref="Start"/>.
        /// </summary>
        public void AddTool(IMcpTool tool)
        {
            bool added;
            lock (_lock)
            {
                if (_state != State.Created)
                    throw new InvalidOperationException("Tools can be added only before the host is started.");
                // A refused development tool returns false here; the log call is made after the
                // lock is released.
                added = _registry.Add(tool);
            }
            if (!added)
                _log.Debug("DevelopmentToolSkipped",
                    "Development tool {Tool} not registered: development tools are not allowed",
                    tool.Definition.Name);
        }

        internal void AddLibraryTool(IMcpTool tool)
        {
            lock (_lock)
            {
                if (_state != State.Created)
                    throw new InvalidOperationException("Tools can be added only before the host is started.");
                _registry.AddLibraryTool(tool);
            }
        }

        /// <summary>
        /// Sets up this host's snapshot store. Only before <see cref="Start"/>.
        /// </summary>
        internal SnapshotStore UseSnapshots(string directory = null)
        {
            lock (_lock)
            {
                if (_state != State.Created)
                    throw new InvalidOperationException(
                        "Snapshots can be set up only before the host is started.");
                _snapshots = new SnapshotStore(directory ?? SnapshotStore.DefaultDirectory,
                    SnapshotLimits.Default, _processId, () => DateTimeOffset.Now, _log);
                return _snapshots;
            }
        }

        /// <summary>
        /// Lifecycle actions run when the host starts and stops. Only before
        /// <see cref="Start"/>.
        /// </summary>
        internal void AddLifecycle(Action onStarted, Action onStopped)
        {
            lock (_lock)
            {
                if (_state != State.Created)
                    throw new InvalidOperationException(
                        "A lifecycle action can be added only before the host is started.");
                _started.Add(onStarted);
                _stopped.Add(onStopped);
            }
        }

        /// <summary>
        /// Registers the plugin self-test tool over the given isolation seam.
        /// Only before <see cref="Start"/>.
        /// </summary>
        internal void AddSelfTests(IEnumerable<SelfTestScenario> scenarios, ISelfTestIsolation isolation)
        {
            // Lazy: every scenario call must hit the registry as it stands
            // then, including the self-test tools added below.
            var runner = new SelfTestRunner(scenarios, isolation,
                (name, arguments, context) => DirectToolCall.Invoke(_registry, name, arguments, context));
            AddTool(new SelfTestRunTool(_pluginId, runner));
        }

        /// <summary>
        /// Starts listening. After a failure nothing is listening and
        /// <see cref="IsRunning"/> is false.
        /// </summary>
        public void Start()
        {
            PipeServer server;
            lock (_lock)
            {
                if (_state != State.Created)
                    throw new InvalidOperationException(
                        _state == State.Running ? "The host is already running."
                                                : "A stopped host cannot be started again; create a new McpHost.");
                // Expired logs and snapshots are cleaned while still in Created, so a failed
                // Start() has still done this cleanup.
                _log.DeleteExpiredFiles();
                if (_snapshots != null) _snapshots.CleanExpired();
                server = new PipeServer(PipeName, OnConnected, _log);
                // On failure _server and _state stay unset, so the host remains in Created and
                // IsRunning stays false.
                try { server.Start(); }
                catch (Exception ex)
                {
                    _log.Error("ServerStartFailed", ex, "Pipe {Pipe} could not be created", PipeName);
                    throw;
                }
                _server = server;
                _state = State.Running;
            }
            // Lifecycle actions run outside the lock, so an action may read IsRunning without
            // deadlocking.
            RunLifecycle(_started, "on start");
            _log.Info("ServerStarted", "Listening on pipe {Pipe}: {Tools} tools, protocol {Protocol}, Lormetra.Mcp {Version}",
                PipeName, _registry.List().Count, 1, "0.5.0");
            if (_allowDevelopmentTools)
            {
                var names = _registry.List().Where(d => d.DevelopmentOnly).Select(d => d.Name).ToArray();
                _log.Warning("DevelopmentToolsEnabled",
                    "Development tools are enabled; never ship this to users. Registered: {Tools}",
                    names.Length == 0 ? "none" : string.Join(", ", names));
            }
        }

        /// <summary>Stops listening and closes every connection. Idempotent.</summary>
        public void Stop()
        {
            PipeServer server;
            (McpConnection Connection, Task Task)[] connections;
            Stopwatch watch;
            lock (_lock)
            {
                if (_state == State.Stopped) return;
                // A host stopped from Created has no server; Stop() still moves it to Stopped, so
                // Start() can no longer be called.
                server = _state == State.Running ? _server : null;
                _state = State.Stopped;
                _server = null;
                // New connections are refused once the state is Stopped, so this copy is the full
                // set to close.
                connections = _connections.Values.ToArray();
            }
            // Starts after the lock so the budget covers only the waits and not the time spent
            // taking the lock.
            watch = Stopwatch.StartNew();

            // Stopping the listener first keeps new connections from arriving while the existing
            // ones drain.
            server?.Stop(TimeSpan.FromMilliseconds(1000));
            // Kill queued jobs before touching connections: otherwise a job
            // still dispatched after this point blocks on Revit while its
            // connection holds Stop() in the drain wait, and the whole wait
            // below spends its budget on one pending tool call.
            _queue.Shutdown();
            Wait(connections.Select(c => c.Connection.DrainAsync()), watch, "answers to waiting calls");
            // Close comes after the drain so calls that already have answers can still send them;
            // closing is what ends each RunAsync task.
            foreach (var entry in connections) entry.Connection.Close();
            Wait(connections.Select(c => c.Task), watch, "connections to close");
            if (server != null)
                _log.Info("ServerStopped", "Pipe {Pipe} closed", PipeName);
            // Own snapshots are deleted only after connections are closed, so no running tool
            // still uses them.
            if (_snapshots != null) _snapshots.DeleteOwn();
            RunLifecycle(_stopped, "on stop");
        }

        public void Dispose() { Stop(); }

        private void OnConnected(NamedPipeServerStream stream)
        {
            // The id is taken outside the lock; a refused connection just uses up one id.
            int id = System.Threading.Interlocked.Increment(ref _nextConnectionId);
            var connection = new McpConnection(id, stream, _handler, _log);
            lock (_lock)
            {
                // A connection that arrives during or after Stop() is disposed and never tracked,
                // so Stop() has nothing left to wait for.
                if (_state != State.Running) { stream.Dispose(); return; }
                var task = Task.Run(connection.RunAsync);
                _connections[id] = (connection, task);
                // The continuation takes _lock itself, so it must not run inline while this lock
                // is held; with default options it runs as a separate task.
                task.ContinueWith(_ =>
                {
                    lock (_lock) _connections.Remove(id);
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Waits until the shared stop budget (<see cref="StopWaitMs"/> since
        /// <paramref name="watch"/>) is spent: every wait of one Stop() draws
        /// on the same budget, otherwise consecutive waits each add up to
        /// it. Waits on an already finished task do not consume it.
        /// </summary>
        private void Wait(IEnumerable<Task> tasks, Stopwatch watch, string what)
        {
            // Example: if 1500 ms have already passed, this wait gets 500 ms; past 2000 ms it gets
            // 0, which only tests whether the tasks have finished.
            int remaining = Math.Max(0, StopWaitMs - (int)watch.ElapsedMilliseconds);
            var all = Task.WhenAll(tasks);
            try
            {
                // A timeout only logs a warning; the tasks keep running in the background after
                // Stop() returns.
                if (!all.Wait(remaining))
                    _log.Warning("ServerStopping",
                        "Pipe {Pipe}: stopped without waiting for {What}", PipeName, what);
            }
            catch (AggregateException ex)
            {
                _log.Error("Error", ex, "Pipe {Pipe}: failure while waiting for {What}", PipeName, what);
            }
        }
    }
}
