/*
 * Keeps one plugin's Agent Mode button, notices and settings window in step with a shared flag
 * file and an agent connection. Toggle reads the flag, runs the enable or disable call on a pool
 * thread, stores the outcome in _pending under _lock and raises a Revit external event. Execute
 * then runs on Revit's thread, takes and clears _pending, redraws the button through Refresh and
 * shows a notice. The file-system handlers raise the same event with nothing pending, so that run
 * only redraws. _busy blocks a new Toggle until Execute consumes a result, and activity toast
 * updates are posted to the dispatcher captured at construction.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Media;
using System.Windows.Threading;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Connect;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// Per-plugin Agent Mode state: the panel button, the shared flag file and the notice
    /// shown after every click.
    /// </summary>
    public sealed partial class AgentModeController : IExternalEventHandler, IDisposable
    {
        /// <summary>
        /// Chooses Russian over English for tooltips, notices, dialog texts and the settings
        /// window.
        /// </summary>
        private readonly bool _russian;
        private readonly object _lock = new object();
        private readonly PushButton _button;
        private readonly AgentModeOptions _options;
        private readonly AiAgentConnection _connection;
        private readonly AgentModeFile _file;
        private readonly McpSettingsStore _settingsStore;
        private readonly McpLogger _log;
        private readonly ExternalEvent _event;
        private readonly Dispatcher _uiDispatcher;
        private readonly FileSystemWatcher _watcher;
        private readonly int _processId;
        private readonly ActivityFeed _activityFeed;
        private readonly ActivityMonitor _activityMonitor;
        /// <summary>
        /// Icon cache filled lazily by Icon: slot 0 is off/16, 1 off/32, 2 on/16, 3 on/32.
        /// </summary>
        private readonly ImageSource[] _icons = new ImageSource[4];
        private ImageSource _tooltipImage;
        /// <summary>
        /// Result of the last switch, handed from the background task to Execute; null means no
        /// switch has finished since the last run, and it is only touched under _lock.
        /// </summary>
        private (AiAgentStatus Status, bool Enabled)? _pending;
        /// <summary>
        /// 1 while a switch is in flight, 0 otherwise; read and written only through Interlocked.
        /// </summary>
        private int _busy;
        private AgentModeToast _toast;
        private ActivityToast _activityToast;
        private AgentModeSettingsWindow _settingsWindow;

        internal AgentModeController(
            PushButton button,
            AgentModeOptions options,
            AiAgentConnection connection,
            AgentModeFile file,
            McpLogger log,
            bool russian,
            McpSettingsStore settingsStore = null)
        {
            _russian = russian;
            _button = button;
            _options = options;
            _connection = connection;
            _file = file;
            _settingsStore = settingsStore ?? McpSettingsStore.Default();
            _log = log;
            // The dispatcher of the constructing thread; activity toasts are later posted to it,
            // so the controller has to be built on the UI thread.
            _uiDispatcher = Dispatcher.CurrentDispatcher;
            _event = ExternalEvent.Create(this);
            _watcher = Watch(file.FilePath);
            // The using block disposes the Process object right after its Id is read.
            using (var current = Process.GetCurrentProcess()) _processId = current.Id;
            _activityFeed = ActivityFeed.Default();
            // Kept last because StartActivityMonitor reads _processId, _activityFeed and
            // _settingsStore, which must already be set.
            _activityMonitor = StartActivityMonitor();
        }

        /// <summary>Switches the agent on or off on a background thread and raises the
        /// external event once the connection has answered.</summary>
        public void Toggle()
        {
            // Two fast clicks must not start two switches behind each other.
            if (Interlocked.Exchange(ref _busy, 1) == 1) return;

            // The direction comes from the flag file, not the connection: with the flag off,
            // turningOn is true and EnableAsync is called.
            bool turningOn = !_file.IsEnabled();
            _log.Info("AgentModeSwitch", "Agent Mode button: turning {State}", turningOn ? "on" : "off");
            System.Threading.Tasks.Task.Run(async () =>
            {
                // Stays null when the call throws, which makes Execute show the Unexpected notice.
                AiAgentStatus status = null;
                try
                {
                    status = turningOn
                        ? await _connection.EnableAsync().ConfigureAwait(false)
                        : await _connection.DisableAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _log.Error("AgentModeSwitch", ex, "Agent Mode switch failed");
                }
                // Stored even after a failure, so that Execute still clears _busy and shows a
                // notice.
                lock (_lock) _pending = (status, turningOn);
                Raise();
            });
        }

        /// <summary>Called from ExternalEvent.Execute, i.e. on Revit's own thread: the
        /// flag file decides what the button shows.</summary>
        internal void Refresh()
        {
            try
            {
                bool on = _file.IsEnabled();
                bool ru = _russian;
                var plugins = RunningPlugins();
                _button.LargeImage = Icon(on, 32);
                _button.Image = Icon(on, 16);
                _button.ToolTip = AgentModeTexts.ToolTip(on, AgentModeTexts.PluginNames(plugins), ru);
                _button.LongDescription = AgentModeTexts.ExtendedToolTip(ru);
                // Built once on first use and then reused on every redraw.
                _button.ToolTipImage = _tooltipImage ?? (_tooltipImage = AgentModeTooltipImage.Create(ru));
                // An open settings window gets the same state as the button.
                _settingsWindow?.SyncState(on, plugins);
            }
            catch (Exception ex)
            {
                _log.Error("AgentModeButton", ex, "Agent Mode button could not be redrawn");
            }
        }

        internal void OpenSettings(IntPtr revitWindow)
        {
            try
            {
                // Only one settings window exists at a time; a second call just brings it to the
                // front.
                if (_settingsWindow != null)
                {
                    _settingsWindow.Activate();
                    return;
                }
                var plugins = RunningPlugins();
                _settingsWindow = AgentModeSettingsWindow.Show(
                    revitWindow,
                    _russian,
                    _file.IsEnabled(),
                    plugins,
                    _settingsStore,
                    _connection,
                    _log,
                    () => Toggle(),
                    _processId,
                    _activityFeed,
                    _activityMonitor);
                // Clearing the field on close lets the next call create a fresh window.
                _settingsWindow.Closed += (_, _) => _settingsWindow = null;
            }
            catch (Exception ex)
            {
                _log.Error("AgentModeSettings", ex, "Agent Mode settings window could not be opened");
                string title = _russian ? "Lormetra — Настройки и история" : "Lormetra — Settings & History";
                string message = _russian
                    ? "Не удалось открыть окно настроек. Подробности записаны в журнал Lormetra MCP."
                    : "Could not open the Settings window. See the Lormetra MCP log for details.";
                TaskDialog.Show(title, message);
            }
        }

        public void Execute(UIApplication app)
        {
            (AiAgentStatus Status, bool Enabled)? done;
            // Taking and clearing under the lock means each result is consumed exactly once, even
            // if the watcher raises the event again meanwhile.
            lock (_lock)
            {
                done = _pending;
                _pending = null;
            }
            // Runs before the pending check so that watcher-only wake-ups still redraw the button.
            Refresh();
            if (!done.HasValue) return;  // an extra wake-up from the watcher
            var (status, enabled) = done.Value;

            // Reset only once a result has been consumed, which is what allows the next click to
            // start a switch.
            Interlocked.Exchange(ref _busy, 0);
            bool ru = _russian;
            var notice = status == null
                ? AgentModeTexts.Unexpected(ru)
                : AgentModeTexts.NoticeAfter(status, enabled, ru);
            ShowNotice(notice, app.MainWindowHandle);
        }

        private void ShowNotice(AgentModeNotice notice, IntPtr revitWindow)
        {
            try
            {
                // Closing both toasts first keeps at most one toast on screen.
                _activityToast?.Close();
                _toast?.Close();
                _toast = AgentModeToast.Show(notice, revitWindow, () => OpenSettings(revitWindow), AgentModeTexts.SettingsLinkToolTip(_russian));
            }
            catch (Exception ex)
            {
                _log.Error("AgentModeButton", ex, "Agent Mode notice window could not be shown; showing a Revit dialog");
                _toast = null;
                // A notice is never swallowed silently: if the window cannot be opened,
                // the same text is still shown in a dialog.
                TaskDialog.Show("Agent Mode", notice.Action == null ? notice.Message : notice.Message + " " + notice.Action);
            }
        }

        private ActivityMonitor StartActivityMonitor()
        {
            var monitor = new ActivityMonitor(_processId, _russian, _activityFeed, _settingsStore, null, true);
            // Posting through BeginInvoke makes ShowActivityToast run on the captured UI thread,
            // whatever thread raises ToastUpdated.
            monitor.ToastUpdated += payload =>
            {
                _uiDispatcher.BeginInvoke(new Action(() => ShowActivityToast(payload)));
            };
            return monitor;
        }

        private void ShowActivityToast(ActivityToastPayload payload)
        {
            try
            {
                // The reverse of ShowNotice: an activity update replaces any open click notice.
                _toast?.Close();
                _toast = null;
                using var current = Process.GetCurrentProcess();
                // No UIApplication is available here, so the owner is taken from the Revit
                // process's main window.
                IntPtr owner = current.MainWindowHandle;
                _activityToast = ActivityToast.ShowOrUpdate(
                    _activityToast, payload, owner, () => OpenSettings(owner), AgentModeTexts.SettingsLinkToolTip(_russian));
            }
            catch (Exception ex)
            {
                _log.Warning("ActivityToast", "Could not show agent activity toast: {Message}", ex.Message);
            }
        }

        /// <summary>
        /// Including PluginId gives each plugin's handler its own name.
        /// </summary>
        public string GetName() => "Lormetra.Mcp Agent Mode " + _options.PluginId;

        public void Dispose()
        {
            _activityMonitor.Dispose();
            // Each window is closed in its own try block, so one failing close does not stop the
            // remaining cleanup.
            try { _activityToast?.Close(); } catch (Exception ex) { _log.Warning("ActivityToast", "Agent activity toast was not closed: {Message}", ex.Message); }
            _activityToast = null;
            try { _settingsWindow?.Close(); } catch (Exception ex) { _log.Warning("AgentModeSettings", "Agent Mode settings window was not closed: {Message}", ex.Message); }
            _settingsWindow = null;
            try { _toast?.Close(); } catch (Exception ex) { _log.Warning("AgentModeButton", "Agent Mode notice was not closed: {Message}", ex.Message); }
            _toast = null;
            _watcher?.Dispose();
            _event.Dispose();
        }

        private void Raise()
        {
            var result = _event.Raise();
            // A refused request is only logged; _pending stays set and is picked up by the next
            // Execute.
            if (result == ExternalEventRequest.Denied || result == ExternalEventRequest.TimedOut)
                _log.Warning("AgentModeButton", "Revit did not accept the Agent Mode update: {Request}", result);
        }

        private ImageSource Icon(bool on, int size)
        {
            // Example: on at 32 pixels gives 2 + 1 = 3, off at 16 gives 0.
            int index = (on ? 2 : 0) + (size == 32 ? 1 : 0);
            return _icons[index] ??= AgentModeIcons.Create(on, size);
        }

        /// <summary>
        /// All four handlers only raise the event; the redraw then reads the flag file on Revit's
        /// thread.
        /// </summary>
        private void OnFlagChanged(object sender, FileSystemEventArgs e) => Raise();

        private void OnFlagCreated(object sender, FileSystemEventArgs e) => Raise();

        private void OnFlagDeleted(object sender, FileSystemEventArgs e) => Raise();

        private void OnFlagRenamed(object sender, RenamedEventArgs e) => Raise();
    }
}
