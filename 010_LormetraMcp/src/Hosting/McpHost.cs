using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Lormetra.Mcp.Logging;
using Lormetra.Mcp.Testing;
using Lormetra.Mcp.Tools;
using Lormetra.Mcp.Transport;

namespace Lormetra.Mcp.Hosting
{
    /// <summary>
    /// Settings for one host. The plugin id and the process id together make up the pipe name and
    /// the log identity.
    /// </summary>
    public sealed class McpHostOptions
    {
        public McpHostOptions(string pluginId, string pluginName, string pluginVersion)
        {
            // Ids are limited to lowercase ASCII letters and digits so they can go into pipe and
            // log names. The id "lormetra" is refused.
            if (pluginId == null || !Regex.IsMatch(pluginId, "^[a-z0-9]+$") || pluginId == "lormetra")
            {
                throw new ArgumentException("Plugin id must contain only lowercase Latin letters and digits; 'lormetra' is reserved.",
                    "pluginId");
            }

            if (string.IsNullOrWhiteSpace(pluginName))
            {
                throw new ArgumentException("Plugin name must not be empty.", "pluginName");
            }

            if (string.IsNullOrWhiteSpace(pluginVersion))
            {
                throw new ArgumentException("Plugin version must not be empty.", "pluginVersion");
            }

            PluginId = pluginId;
            PluginName = pluginName;
            PluginVersion = pluginVersion;
            using (Process own = Process.GetCurrentProcess())
            {
                ProcessId = own.Id;
            }
        }

        public string PluginId { get; }
        public string PluginName { get; }
        public string PluginVersion { get; }
        public string RevitVersion { get; set; }
        public string RevitBuild { get; set; }
        public string RevitLanguage { get; set; }

        /// <summary>
        /// Gives the server a channel into Revit's own journal. Null means its diagnostics
        /// go to <see cref="Lormetra.Mcp.Logging.McpFileLog"/> alone.
        /// </summary>
        public IMcpLog Log { get; set; }

        /// <summary>
        /// Whether tools marked development-only may be registered at all. Defaults to false.
        /// </summary>
        public bool AllowDevelopmentTools { get; set; }

        /// <summary>
        /// Whether the agent is permitted to act on this model right now. Null means it is
        /// always permitted.
        /// </summary>
        internal Func<bool> IsAgentModeOn { get; set; }

        /// <summary>
        /// Whether this plugin is enabled. Null means it always is.
        /// </summary>
        internal Func<bool> IsPluginEnabled { get; set; }

        /// <summary>
        /// Folder the log is written into. Null means the default shared folder, and it exists
        /// for tests to aim at a temporary one.
        /// </summary>
        internal string LogDirectory { get; set; }

        /// <summary>
        /// Identifies the instance in the pipe name and the log. The constructor sets it to
        /// this process.
        /// </summary>
        internal int ProcessId { get; set; }

        /// <summary>
        /// Defaults to true, unlike AllowDevelopmentTools.
        /// </summary>
        public bool AllowViewTempTool { get; set; } = true;
    }

    /// <summary>
    /// One Revit plugin's channel into its assistant. Construct it, <c>AddTool</c> the
    /// plugin's own tools, then <c>Start</c>.
    /// It owns every pipe, thread and queue it creates; <c>Stop</c> releases all of them.
    /// </summary>
    public sealed class McpHost : IDisposable
    {
        /// <summary>
        /// A single budget for the whole of Stop, shared by both Wait calls. Time used by the first
        /// wait shortens the second.
        /// </summary>
        private const int StopWaitMs = 2000;

        private readonly string _pluginId;
        private readonly McpToolRegistry _registry;
        private readonly bool _allowDevelopmentTools;
        private readonly McpJobQueue _queue;
        private readonly McpLogger _log;
        private readonly ProtocolHandler _handler;
        private readonly int _processId;

        private readonly object _lock = new object();
        /// <summary>
        /// Maps a connection id to the connection and its RunAsync task. Each entry removes itself
        /// when its task ends.
        /// </summary>
        private readonly Dictionary<int, ValueTuple<McpConnection, Task>> _connections = new Dictionary<int, ValueTuple<McpConnection, Task>>();
        private readonly List<Action> _started = new List<Action>();
        private readonly List<Action> _stopped = new List<Action>();
        private SnapshotStore _snapshots;
        private PipeServer _server;
        private int _nextConnectionId;
        /// <summary>
        /// Moves only forward, Created to Running to Stopped. Every registration method requires
        /// Created.
        /// </summary>
        private State _state;

        private enum State
        {
            Created,
            Running,
            Stopped,
        }

        public McpHost(McpHostOptions options, IMcpDispatcher dispatcher)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            _pluginId = options.PluginId;
            _processId = options.ProcessId;

            PipeName = PipeNames.For(options.PluginId, options.ProcessId);

            _log = new McpLogger(
                options.Log,
                McpFileLog.ForPlugin(
                    options.LogDirectory ?? McpFileLog.DefaultDirectory,
                    options.PluginId,
                    options.ProcessId,
                    () => DateTimeOffset.Now));

            _allowDevelopmentTools = options.AllowDevelopmentTools;

            _registry = new McpToolRegistry(options.PluginId, options.AllowDevelopmentTools);
            _queue = new McpJobQueue(dispatcher);
            _handler = new ProtocolHandler(options, _registry, _queue, _log);
        }

        /// <summary>
        /// The pipe this host listens on, derived from the plugin id and the process id.
        /// </summary>
        public string PipeName { get; }

        public bool IsRunning
        {
            get
            {
                lock (_lock)
                {
                    return _state == State.Running;
                }
            }
        }

        /// <summary>
        /// Registers one of the plugin's own tools. Development-only tools are skipped (not
        /// registered) unless the host was created with development tools allowed. Tools can
        /// be added only before the host is started.
        /// </summary>
        public void AddTool(IMcpTool tool)
        {
            bool registered;
            lock (_lock)
            {
                if (_state != State.Created)
                {
                    throw new InvalidOperationException("Tools can be added only before the host is started.");
                }

                // Returns false only when a development tool is skipped. The host is logged
                // outside the lock.
                registered = _registry.Add(tool);
            }

            if (!registered)
            {
                _log.Debug("DevelopmentToolSkipped", "Development tool {Tool} not registered: development tools are not allowed",
                    tool.Definition.Name);
            }
        }

        /// <summary>
        /// Registers one of the plugin library's own tools. Like <c>AddTool</c>, it can be
        /// added only before the host is started.
        /// </summary>
        internal void AddLibraryTool(IMcpTool tool)
        {
            lock (_lock)
            {
                if (_state != State.Created)
                {
                    throw new InvalidOperationException("Tools can be added only before the host is started.");
                }

                _registry.AddLibraryTool(tool);
            }
        }

        /// <summary>
        /// Roots a snapshot store for this instance, which the host cleans up on stop.
        /// Can be set up only before the host is started.
        /// </summary>
        internal SnapshotStore UseSnapshots(string directory = null)
        {
            lock (_lock)
            {
                if (_state != State.Created)
                {
                    throw new InvalidOperationException("Snapshots can be set up only before the host is started.");
                }

                _snapshots = new SnapshotStore(
                    directory ?? SnapshotStore.DefaultDirectory,
                    SnapshotLimits.Default,
                    _processId,
                    () => DateTimeOffset.Now,
                    _log,
                    null);
                return _snapshots;
            }
        }

        /// <summary>
        /// Adds actions the host runs when it starts and when it stops. Can be added only
        /// before the host is started.
        /// </summary>
        internal void AddLifecycle(Action onStarted, Action onStopped)
        {
            lock (_lock)
            {
                if (_state != State.Created)
                {
                    throw new InvalidOperationException("A lifecycle action can be added only before the host is started.");
                }

                _started.Add(onStarted);
                _stopped.Add(onStopped);
            }
        }

        /// <summary>
        /// Runs every action even when an earlier one throws. OutOfMemoryException is let through
        /// rather than logged.
        /// </summary>
        private void RunLifecycle(List<Action> actions, string what)
        {
            foreach (Action action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception error) when (!(error is OutOfMemoryException))
                {
                    // An action that throws would otherwise skip every action after it.
                    _log.Error("LifecycleActionFailed", error, "Pipe {Pipe}: an action failed {What}", PipeName, what);
                }
            }
        }

        /// <summary>
        /// Registers <c>selftest</c> and its scenarios. Registering it calls <c>AddTool</c>,
        /// which skips a development-only tool when the host was created without development
        /// tools allowed.
        /// </summary>
        internal void AddSelfTests(IEnumerable<SelfTestScenario> scenarios, ISelfTestIsolation isolation)
        {
            // The runner calls tools straight through the registry, not through the pipe protocol.
            var runner = new SelfTestRunner(scenarios, isolation,
                (name, arguments, context) => DirectToolCall.Invoke(_registry, name, arguments, context));
            AddTool(new SelfTestRunTool(_pluginId, runner));
        }

        /// <summary>
        /// Creates the pipe and starts listening. Returns once the pipe exists, without
        /// waiting for a client. Throws if the pipe cannot be created.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                if (_state != State.Created)
                {
                    throw new InvalidOperationException(_state == State.Running
                        ? "The host is already running."
                        : "A stopped host cannot be started again; create a new McpHost.");
                }

                // Cleans up what earlier instances left behind before any new files appear.
                // CleanExpired(0) is called with no age limit.
                _log.DeleteExpiredFiles();
                _snapshots?.CleanExpired(0);

                PipeServer server = new PipeServer(PipeName, OnConnected, _log);
                try
                {
                    server.Start();
                }
                catch (Exception error)
                {
                    _log.Error("ServerStartFailed", error, "Pipe {Pipe} could not be created", PipeName);
                    throw;
                }

                // Assigned only after server.Start succeeds, so a failed start leaves the host in
                // Created and Start can be tried again.
                _server = server;
                _state = State.Running;
            }

            // Off the lock.
            RunLifecycle(_started, "on start");

            // The logged protocol number and the library version are the fixed McpVersion values.
            _log.Info("ServerStarted", "Listening on pipe {Pipe}: {Tools} tools, protocol {Protocol}, Lormetra.Mcp {Version}",
                PipeName, _registry.List().Count, Protocol.McpVersion.Protocol, Protocol.McpVersion.Product);

            // A clean log on the reporter's machine is what tells us the tools were stripped.
            if (_allowDevelopmentTools)
            {
                string[] developmentTools = _registry.List()
                    .Where(delegate(Protocol.ToolDefinition d) { return d.DevelopmentOnly; })
                    .Select(delegate(Protocol.ToolDefinition d) { return d.Name; })
                    .ToArray();
                _log.Warning("DevelopmentToolsEnabled", "Development tools are enabled; never ship this to users. Registered: {Tools}",
                    developmentTools.Length == 0 ? "none" : string.Join(", ", developmentTools));
            }
        }

        /// <summary>
        /// Stops listening, closes every connection and releases the pipe. Idempotent; a
        /// stopped host cannot be started again.
        /// </summary>
        public void Stop()
        {
            PipeServer server;
            ValueTuple<McpConnection, Task>[] connections;
            lock (_lock)
            {
                if (_state == State.Stopped)
                {
                    return;
                }

                // A host that never ran has no server, so Stop only marks it Stopped and skips the
                // pipe log line.
                server = _state == State.Running ? _server : null;
                _state = State.Stopped;
                _server = null;
                // Copied under the lock. Connections accepted after this see the host as Stopped
                // and dispose themselves.
                connections = _connections.Values.ToArray();
            }

            Stopwatch watch = Stopwatch.StartNew();

            // No new connection can appear, but an accept already in progress can land
            // after this call returns. It finds the host stopped and disposes what it got.
            if (server != null)
            {
                server.Stop(TimeSpan.FromMilliseconds(1000));
            }

            // Queued calls are answered now instead of waiting out their timeout.
            _queue.Shutdown();

            Wait(connections.Select(delegate(ValueTuple<McpConnection, Task> c) { return c.Item1.DrainAsync(); }), watch,
                "answers to waiting calls");

            // Closing comes after the drain so answers already computed are still written out.
            foreach (ValueTuple<McpConnection, Task> pair in connections)
            {
                pair.Item1.Close();
            }

            Wait(connections.Select(delegate(ValueTuple<McpConnection, Task> c) { return c.Item2; }), watch, "connections to close");

            if (server != null)
            {
                _log.Info("ServerStopped", "Pipe {Pipe} closed", PipeName);
            }

            // Only this instance's snapshots are deleted, and only after every connection is done
            // with them.
            _snapshots?.DeleteOwn();

            RunLifecycle(_stopped, "on stop");
        }

        public void Dispose()
        {
            Stop();
        }

        private void OnConnected(NamedPipeServerStream stream)
        {
            // The id is taken outside the lock, so ids are unique but can skip numbers when a late
            // accept is discarded.
            int id = Interlocked.Increment(ref _nextConnectionId);
            McpConnection connection = new McpConnection(id, stream, _handler, _log);

            lock (_lock)
            {
                // This is an accept that raced Stop. The stream is disposed here because no one
                // else owns it.
                if (_state != State.Running)
                {
                    stream.Dispose();
                    return;
                }

                Task task = Task.Run(connection.RunAsync);
                _connections[id] = new ValueTuple<McpConnection, Task>(connection, task);
                task.ContinueWith(delegate(Task _)
                    {
                        lock (_lock)
                        {
                            _connections.Remove(id);
                        }
                    },
                    CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
            }
        }

        private void Wait(IEnumerable<Task> tasks, Stopwatch watch, string what)
        {
            // Whatever part of the 2000 ms is left. For example, if the first wait used 1500 ms,
            // the second gets 500 ms, and 0 means no wait at all.
            int remaining = Math.Max(0, StopWaitMs - (int)watch.ElapsedMilliseconds);
            try
            {
                // Any task that faulted shows up here as an AggregateException. It is logged
                // rather than thrown, so Stop still finishes.
                if (!Task.WhenAll(tasks).Wait(remaining))
                {
                    _log.Warning("ServerStopping", "Pipe {Pipe}: stopped without waiting for {What}", PipeName, what);
                }
            }
            catch (AggregateException error)
            {
                _log.Error("Error", error, "Pipe {Pipe}: failure while waiting for {What}", PipeName, what);
            }
        }
    }
}
