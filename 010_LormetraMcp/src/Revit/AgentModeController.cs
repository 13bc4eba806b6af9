using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Connect;
using Lormetra.Mcp.Transport;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Логика кнопки Agent Mode одного плагина: переключение режима, перерисовка кнопки,
/// уведомления и окно настроек.
/// </summary>
public sealed class AgentModeController : IExternalEventHandler, IDisposable
{
    /// <summary>
    /// Holds one object per plugin button; every member below serves only that button and its
    /// windows.
    /// </summary>
    private readonly Autodesk.Revit.UI.PushButton _button;
    private readonly AgentModeOptions _options;
    private readonly AiAgentConnection _connection;
    private readonly AgentModeFile _file;
    private readonly McpSettingsStore _settingsStore;
    private readonly McpLogger _log;
    private readonly ExternalEvent _event;
    private readonly Dispatcher _uiDispatcher;
    /// <summary>
    /// Four cached icons indexed by state and size, built on first use by Icon.
    /// </summary>
    private readonly ImageSource[] _icons = new ImageSource[4];
    private readonly FileSystemWatcher? _watcher;
    private readonly int _processId;
    private readonly ActivityFeed _activityFeed;
    private readonly ActivityMonitor _activityMonitor;
    private readonly bool _russian;
    /// <summary>
    /// Guards only _pending, which a pool thread writes and the Revit event handler reads and
    /// clears.
    /// </summary>
    private readonly object _lock = new();
    private ImageSource? _tooltipImage;

    /// <summary>
    /// Результат переключения и его направление — заполняется вне UI-потока, а забирается в обработчике внешнего события Revit.
    /// </summary>
    private (AiAgentStatus? Status, bool On)? _pending;

    /// <summary>
    /// Сторож от повторного щелчка, пока предыдущее переключение ещё не завершилось.
    /// </summary>
    private int _busy;

    /// <summary>
    /// Единственное живое окно уведомления кнопки; новое окно само закрывает старое — в очереди их никогда не бывает больше одного.
    /// </summary>
    private AgentModeToast? _toast;

    /// <summary>
    /// Непрерывное уведомление заменяется позицией внутри той же плашки, а не новым окном.
    /// </summary>
    private ActivityToast? _activityToast;

    /// <summary>
    /// Единственное окно настроек и истории — повторный щелчок по кнопке поднимает его, а не открывает второе.
    /// </summary>
    private AgentModeSettingsWindow? _settingsWindow;

    /// <summary>
    /// Must run on the Revit UI thread: the dispatcher captured here is the one later activity
    /// updates are marshalled to, and ExternalEvent.Create is expected from Revit's own context.
    /// </summary>
    internal AgentModeController(
        Autodesk.Revit.UI.PushButton button,
        AgentModeOptions options,
        AiAgentConnection connection,
        AgentModeFile file,
        McpLogger log,
        bool russian,
        McpSettingsStore? settingsStore = null)
    {
        _russian = russian;
        _button = button;
        _options = options;
        _connection = connection;
        _file = file;
        _settingsStore = settingsStore ?? McpSettingsStore.Default();
        _log = log;
        _uiDispatcher = Dispatcher.CurrentDispatcher;
        _event = ExternalEvent.Create(this);
        _watcher = Watch(file.FilePath);
        using var process = Process.GetCurrentProcess();
        _processId = process.Id;
        _activityFeed = ActivityFeed.Default();
        _activityMonitor = StartActivityMonitor();
    }

    /// <summary>
    /// Включает или выключает режим через подключение к агенту вне UI-потока; результат
    /// передаётся кнопке через внешнее событие Revit.
    /// </summary>
    public void Toggle()
    {
        // Only the first click takes the guard; it is released in Execute once the switch result
        // arrives, so a failed switch still frees it because _pending is always set below.
        if (Interlocked.Exchange(ref _busy, 1) == 1)
            return;
        // The direction is read from the shared state file, not from the button, so a change made
        // in another process is taken into account.
        var turningOn = !_file.IsEnabled();
        _log.Info("AgentModeSwitch", "Agent Mode button: turning {State}",
            turningOn ? "on" : "off");
        // The connection call may be slow, so it runs off the UI thread; button state may only be
        // touched inside Execute, reached through Raise.
        _ = Task.Run(async () =>
        {
            // Stays null when the switch throws; Execute then shows the generic unexpected-result
            // notice instead of a status.
            AiAgentStatus? status = null;
            try
            {
                status = turningOn
                    ? await _connection.EnableAsync().ConfigureAwait(false)
                    : await _connection.DisableAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _log.Error("AgentModeSwitch", e, "Agent Mode switch failed");
            }
            // Set before Raise so the handler already sees the result; a later result overwrites
            // an unread one, and only the last one is shown.
            lock (_lock) _pending = (status, turningOn);
            Raise();
        });
    }

    /// <summary>
    /// Перерисовывает кнопку под текущее состояние переключателя и список плагинов процесса.
    /// </summary>
    internal void Refresh()
    {
        // Called from the external event for every watcher change, so a redraw failure is only
        // logged and never escapes into Revit.
        try
        {
            var on = _file.IsEnabled();
            var russian = _russian;
            var plugins = RunningPlugins();
            _button.LargeImage = Icon(on, 32);
            _button.Image = Icon(on, 16);
            _button.ToolTip = AgentModeTexts.ToolTip(on, AgentModeTexts.PluginNames(plugins), russian);
            _button.LongDescription = AgentModeTexts.ExtendedToolTip(russian);
            // The tooltip image depends only on the language, so it is built once and reused.
            _button.ToolTipImage = _tooltipImage ??= AgentModeTooltipImage.Create(russian);
            _settingsWindow?.SyncState(on, plugins);
        }
        catch (Exception e)
        {
            _log.Error("AgentModeButton", e, "Agent Mode button could not be redrawn");
        }
    }

    /// <summary>
    /// Открывает окно настроек и журнала разговоров поверх главного окна Revit.
    /// Повторный щелчок по кнопке поднимает уже открытое окно.
    /// </summary>
    internal void OpenSettings(nint revitWindow)
    {
        try
        {
            // Only one settings window at a time; the Closed handler below clears the field so the
            // next click opens a fresh one.
            if (_settingsWindow is not null)
            {
                _settingsWindow.Activate();
                return;
            }
            var plugins = RunningPlugins();
            // Toggle is handed over so the window switches the mode through the same guarded path
            // as the button.
            var window = AgentModeSettingsWindow.Show(revitWindow, _russian,
                _file.IsEnabled(), plugins,
                _settingsStore, _connection, _log, Toggle,
                _processId, _activityFeed, _activityMonitor);
            window.Closed += (_, _) => _settingsWindow = null;
            _settingsWindow = window;
        }
        catch (Exception e)
        {
            _log.Error("AgentModeSettings", e,
                "Agent Mode settings window could not be opened");
            var title = _russian ? "Lormetra — Настройки и история" : "Lormetra — Settings & History";
            var message = _russian
                ? "Не удалось открыть окно настроек. Подробности записаны в журнал Lormetra MCP."
                : "Could not open the Settings window. See the Lormetra MCP log for details.";
            TaskDialog.Show(title, message);
        }
    }

    /// <summary>
    /// Обработчик внешнего события: перерисовывает кнопку и, если переключение завершилось,
    /// показывает уведомление о его результате.
    /// </summary>
    public void Execute(UIApplication app)
    {
        (AiAgentStatus? Status, bool On)? pending;
        // Take and clear the result atomically, so each switch result is shown exactly once even
        // if the event is raised again by the file watcher.
        lock (_lock)
        {
            pending = _pending;
            _pending = null;
        }
        Refresh();
        // Events raised only by the watcher carry no result: the button is redrawn but no notice
        // is shown and the busy guard is left untouched.
        if (pending is not (var status, var turnedOn))
            return;
        Interlocked.Exchange(ref _busy, 0);
        var russian = _russian;
        var notice = status is null
            ? AgentModeTexts.Unexpected(russian)
            : AgentModeTexts.NoticeAfter(status, turnedOn, russian);
        ShowNotice(notice, app.MainWindowHandle);
    }

    /// <summary>
    /// Уведомление кнопки: маленькое окно на главном окне Revit
    /// (<see cref="AgentModeToast"/>). Если окно построить не выходит — тот же текст
    /// показывается диалогом Revit.
    /// </summary>
    private void ShowNotice(AgentModeNotice notice, nint revitWindow)
    {
        try
        {
            // The notice replaces any activity strip so at most one of the two windows is visible
            // at a time.
            _activityToast?.Close();
            _toast?.Close();
            _toast = AgentModeToast.Show(notice, revitWindow, () => OpenSettings(revitWindow),
                AgentModeTexts.SettingsLinkToolTip(_russian));
        }
        catch (Exception e)
        {
            _log.Error("AgentModeButton", e,
                "Agent Mode notice window could not be shown; showing a Revit dialog");
            // Cleared so Dispose and the next notice do not try to close a window that was never
            // shown.
            _toast = null;
            TaskDialog.Show("Agent Mode", notice.Action is null
                ? notice.Message
                : notice.Message + " " + notice.Action);
        }
    }

    private ActivityMonitor StartActivityMonitor()
    {
        var monitor = new ActivityMonitor(
            _processId,
            _russian,
            _activityFeed,
            _settingsStore,
            null,
            true);
        // Monitor events can arrive on any thread; the strip is a WPF window, so it is built on
        // the UI dispatcher captured in the constructor.
        monitor.ToastUpdated += payload => _uiDispatcher.BeginInvoke(() => ShowActivityToast(payload));
        return monitor;
    }

    /// <summary>
    /// Показывает или обновляет плашку активности агента; уведомление кнопки при этом закрывается.
    /// </summary>
    private void ShowActivityToast(ActivityToastPayload payload)
    {
        try
        {
            _toast?.Close();
            _toast = null;
            var process = Process.GetCurrentProcess();
            nint owner;
            using (process)
            {
                owner = process.MainWindowHandle;
            }
            // The existing strip is passed in so a running activity updates the same window rather
            // than stacking new ones.
            _activityToast = ActivityToast.ShowOrUpdate(_activityToast, payload, owner,
                () => OpenSettings(owner), AgentModeTexts.SettingsLinkToolTip(_russian));
        }
        catch (Exception e)
        {
            _log.Warning(nameof(ActivityToast),
                "Could not show agent activity toast: {Message}", e.Message);
        }
    }

    /// <summary>
    /// Закрывает окна кнопки и останавливает наблюдение, чтобы они не дожили до выхода из Revit.
    /// </summary>
    public void Dispose()
    {
        // The monitor is stopped first so no update can reopen the activity strip after it is
        // closed below.
        _activityMonitor.Dispose();
        // Each close is wrapped separately so one failing window does not leave the others open.
        try { _activityToast?.Close(); } catch (Exception e) { _log.Warning(nameof(ActivityToast), "Agent activity toast was not closed: {Message}", e.Message); }
        _activityToast = null;
        try { _settingsWindow?.Close(); } catch (Exception e) { _log.Warning("AgentModeSettings", "Agent Mode settings window was not closed: {Message}", e.Message); }
        _settingsWindow = null;
        try { _toast?.Close(); } catch (Exception e) { _log.Warning("AgentModeButton", "Agent Mode notice was not closed: {Message}", e.Message); }
        _toast = null;
        _watcher?.Dispose();
        // The event goes last because the watcher, until disposed, can still call Raise on it.
        _event.Dispose();
    }

    public string GetName() =>
        "Lormetra.Mcp Agent Mode " + _options.PluginId;

    private void Raise()
    {
        var request = _event.Raise();
        // Revit may refuse the request; the button then stays stale until the next file change or
        // click.
        if (request is ExternalEventRequest.Denied or ExternalEventRequest.TimedOut)
            _log.Warning("AgentModeButton",
                "Revit did not accept the Agent Mode update: {Request}", request);
    }

    private ImageSource Icon(bool on, int size)
    {
        // Example: on at 32 px gives index 2 + 1 = 3; off at 16 px gives 0. Any size other than 32
        // is treated as the small slot.
        var index = (on ? 2 : 0) + (size == 32 ? 1 : 0);
        return _icons[index] ??= AgentModeIcons.Create(on, size);
    }

    /// <summary>
    /// Плагины Lormetra текущего процесса Revit, найденные по их трубам MCP.
    /// </summary>
    private IReadOnlyList<string> RunningPlugins()
    {
        try
        {
            using var process = Process.GetCurrentProcess();
            return AgentModeTexts.PluginIdsOfProcess(PipeList.All(), process.Id);
        }
        catch (Exception e) when (e is Win32Exception or IOException or UnauthorizedAccessException)
        {
            _log.Warning("AgentModeButton",
                "Lormetra plugin pipes could not be listed: {Message}", e.Message);
            // An empty list just means no plugin names appear in the tooltip and settings window.
            return [];
        }
    }

    /// <summary>
    /// Переключатель может быть изменён из другого процесса — кнопка должна это увидеть. Наблюдение только перерисовывает кнопку.
    /// </summary>
    private FileSystemWatcher? Watch(string filePath)
    {
        try
        {
            var folder = Path.GetDirectoryName(filePath)!;
            // The folder may not exist yet; the watcher throws on a missing directory, so it is
            // created first.
            Directory.CreateDirectory(folder);
            var result = new FileSystemWatcher(folder, Path.GetFileName(filePath))
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime
            };
            // All four kinds of change are watched because the state file may be rewritten,
            // replaced by rename or deleted.
            result.Changed += (_, _) => Raise();
            result.Created += (_, _) => Raise();
            result.Deleted += (_, _) => Raise();
            result.Renamed += (_, _) => Raise();
            result.EnableRaisingEvents = true;
            return result;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException)
        {
            _log.Warning("AgentModeButton",
                "agent-mode.json is not watched, the button updates after its own clicks: {Message}",
                e.Message);
            // Without a watcher the button only redraws after its own clicks.
            return null;
        }
    }
}
