using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Lormetra.Mcp.Connect;
using Lormetra.Mcp.Logging;
using ActivityEvent = Lormetra.Mcp.Connect.ActivityEvent;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// The Settings &amp; History window of the Agent Mode button: the mode and its switch, the
/// plugins of this Revit and whether each is offered to agents, the AI clients the adapter knows,
/// the toast and history settings (saved at once through <see cref="McpSettingsStore"/>), and the
/// list of agent calls read from the activity feed and kept up to date by the monitor.
/// </summary>
internal sealed partial class AgentModeSettingsWindow : Window
{
    private static readonly McpToastMode[] ToastModes = [McpToastMode.All, McpToastMode.ErrorsOnly, McpToastMode.Off];
    private static readonly McpHistoryScope[] Scopes = [McpHistoryScope.CurrentRevit, McpHistoryScope.All];

    private readonly bool _russian;
    private readonly McpSettingsStore _store;
    private readonly AiAgentConnection _connection;
    private readonly McpLogger _log;
    private readonly Action _toggle;
    private readonly ActivityFeed _feed;
    private readonly ActivityMonitor _monitor;
    private readonly ActivityHistoryViewModel _history;
    private McpSettings _settings;
    private bool _loading = true;

    private AgentModeSettingsWindow(bool russian, bool isOn, IReadOnlyList<string> pluginIds, McpSettingsStore store,
        AiAgentConnection connection, McpLogger log, Action toggle, int processId, ActivityFeed feed, ActivityMonitor monitor)
    {
        InitializeComponent();
        _russian = russian;
        _store = store;
        _connection = connection;
        _log = log;
        _toggle = toggle;
        _feed = feed;
        _monitor = monitor;
        _settings = store.Load();
        _history = new ActivityHistoryViewModel(processId, russian, _settings.HistoryScope);

        Title = SettingsWindowTexts.WindowTitle(russian);
        SettingsTab.Header = SettingsWindowTexts.SettingsTab(russian);
        HistoryTab.Header = SettingsWindowTexts.HistoryTab(russian);
        AgentModeTitle.Text = SettingsWindowTexts.AgentModeSectionTitle(russian);
        ClientsTitle.Text = SettingsWindowTexts.ClientsSectionTitle(russian);
        RefreshButton.Content = SettingsWindowTexts.RefreshButton(russian);
        ToastsTitle.Text = SettingsWindowTexts.ToastsSectionTitle(russian);
        DurationLabel.Text = SettingsWindowTexts.ToastDurationLabel(russian);
        HistoryTitle.Text = SettingsWindowTexts.HistorySectionTitle(russian);
        HistoryEnabledBox.Content = SettingsWindowTexts.HistoryEnabledLabel(russian);
        ScopeCaption.Text = SettingsWindowTexts.HistoryScopeCaption(russian);
        OpenLogsButton.Content = SettingsWindowTexts.OpenLogsButton(russian);
        ErrorsOnlyBox.Content = SettingsWindowTexts.HistoryErrorsOnlyLabel(russian);
        SearchBox.ToolTip = SettingsWindowTexts.HistorySearchPlaceholder(russian);
        ClearHistoryButton.Content = SettingsWindowTexts.ClearHistoryButton(russian);
        CloseButton.Content = SettingsWindowTexts.CloseButton(russian);
        TimeColumn.Header = SettingsWindowTexts.HistoryTimeColumn(russian);
        PluginColumn.Header = SettingsWindowTexts.HistoryPluginColumn(russian);
        ToolColumn.Header = SettingsWindowTexts.HistoryToolColumn(russian);
        StatusColumn.Header = SettingsWindowTexts.HistoryStatusColumn(russian);
        DurationColumn.Header = SettingsWindowTexts.HistoryDurationColumn(russian);

        ToastModeBox.ItemsSource = ToastModes.Select(m => SettingsWindowTexts.ToastModeLabel(m, russian)).ToArray();
        ToastModeBox.SelectedIndex = Array.IndexOf(ToastModes, _settings.ToastMode);
        DurationBox.ItemsSource = Enumerable.Range(McpSettings.MinToastDurationSeconds,
            McpSettings.MaxToastDurationSeconds - McpSettings.MinToastDurationSeconds + 1).ToArray();
        DurationBox.SelectedItem = _settings.ToastDurationSeconds;
        HistoryEnabledBox.IsChecked = _settings.HistoryEnabled;
        ScopeBox.ItemsSource = Scopes.Select(s => SettingsWindowTexts.HistoryScopeLabel(s, russian)).ToArray();
        ScopeBox.SelectedIndex = Array.IndexOf(Scopes, _settings.HistoryScope);
        HistoryScopeBox.ItemsSource = Scopes.Select(s => SettingsWindowTexts.HistoryScopeShortLabel(s, russian)).ToArray();
        HistoryScopeBox.SelectedIndex = Array.IndexOf(Scopes, _history.Scope);

        SyncState(isOn, pluginIds);
        _history.Changed += OnHistoryChanged;
        _history.LoadFromFeed(feed);
        _monitor.ActivityObserved += OnActivityObserved;
        Closed += (_, _) => _monitor.ActivityObserved -= OnActivityObserved;
        Loaded += async (_, _) => await LoadClientsAsync();
        _loading = false;
    }

    public static AgentModeSettingsWindow Show(nint revitWindow, bool russian, bool isOn, IReadOnlyList<string> pluginIds,
        McpSettingsStore store, AiAgentConnection connection, McpLogger log, Action toggle, int processId,
        ActivityFeed feed, ActivityMonitor monitor)
    {
        var window = new AgentModeSettingsWindow(russian, isOn, pluginIds, store, connection, log, toggle, processId, feed, monitor);
        if (revitWindow != IntPtr.Zero)
        {
            new WindowInteropHelper(window).Owner = revitWindow;
        }
        window.Show();
        return window;
    }

    /// <summary>Shows the mode and the plugins as the button sees them now.</summary>
    public void SyncState(bool on, IReadOnlyList<string> pluginIds)
    {
        StateLabel.Text = SettingsWindowTexts.AgentModeStateLabel(on, _russian);
        ToggleButton.Content = SettingsWindowTexts.ToggleButtonLabel(on, _russian);
        ToggleButton.IsEnabled = true;
        PluginsLabel.Text = SettingsWindowTexts.PluginsLabel(AgentModeTexts.PluginNames(pluginIds), _russian);
        PluginBoxes.Children.Clear();
        foreach (var id in pluginIds)
        {
            var box = new CheckBox
            {
                Content = AgentModeTexts.PluginNames([id])[0],
                IsChecked = _settings.IsPluginEnabled(id),
                Margin = new Thickness(0, 2, 0, 0),
            };
            box.Click += (_, _) => Save(_settings.WithPluginEnabled(id, box.IsChecked == true));
            PluginBoxes.Children.Add(box);
        }
    }

    private async Task LoadClientsAsync()
    {
        ClientsText.Text = SettingsWindowTexts.ClientsLoading(_russian);
        RefreshButton.IsEnabled = false;
        try
        {
            var status = await _connection.GetStatusAsync();
            var lines = status.Clients.Select(c =>
                SettingsWindowTexts.ClientDisplayName(c.Client) + ": " + SettingsWindowTexts.ClientStateLabel(c, _russian)).ToList();
            if (status.Message is { Length: > 0 } message) lines.Add(message);
            ClientsText.Text = string.Join(Environment.NewLine, lines);
        }
        catch (Exception e)
        {
            _log.Error("AgentModeSettings", e, "AI clients could not be read");
            ClientsText.Text = e.Message;
        }
        finally
        {
            RefreshButton.IsEnabled = true;
        }
    }

    private void Save(McpSettings settings)
    {
        try
        {
            _store.Save(settings);
            _settings = settings;
        }
        catch (Exception e) when (e is System.IO.IOException or UnauthorizedAccessException)
        {
            _log.Warning("AgentModeSettings", "Settings were not saved: {Message}", e.Message);
        }
    }

    private void OnSettingChanged(object sender, RoutedEventArgs e)
    {
        if (_loading || ToastModeBox.SelectedIndex < 0 || ScopeBox.SelectedIndex < 0 || DurationBox.SelectedItem is not int seconds) return;
        Save(_settings with
        {
            ToastMode = ToastModes[ToastModeBox.SelectedIndex],
            ToastDurationSeconds = seconds,
            HistoryEnabled = HistoryEnabledBox.IsChecked == true,
            HistoryScope = Scopes[ScopeBox.SelectedIndex],
        });
    }

    private void OnClose(object sender, RoutedEventArgs e) => Close();

    private void OnToggle(object sender, RoutedEventArgs e)
    {
        // The controller switches through the adapter and calls SyncState when it is done.
        ToggleButton.IsEnabled = false;
        _toggle();
    }

    private async void OnRefresh(object sender, RoutedEventArgs e) => await LoadClientsAsync();

    private void OnOpenLogs(object sender, RoutedEventArgs e)
    {
        System.IO.Directory.CreateDirectory(McpFileLog.DefaultDirectory);
        Process.Start(new ProcessStartInfo(McpFileLog.DefaultDirectory) { UseShellExecute = true })?.Dispose();
    }

    private void OnFilterChanged(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        _history.SearchText = SearchBox.Text;
        _history.ErrorsOnly = ErrorsOnlyBox.IsChecked == true;
        if (HistoryScopeBox.SelectedIndex >= 0) _history.Scope = Scopes[HistoryScopeBox.SelectedIndex];
    }

    private void OnClearHistory(object sender, RoutedEventArgs e)
    {
        _feed.ClearAll();
        _history.Clear();
    }

    private void OnHistorySelected(object sender, SelectionChangedEventArgs e)
    {
        DetailsText.Text = HistoryList.SelectedItem is ActivityHistoryItem item
            ? item.DetailsText
            : SettingsWindowTexts.HistorySelectCallHint(_russian);
    }

    private void OnActivityObserved(ActivityEvent item) => Dispatcher.BeginInvoke(() => _history.ApplyEvent(item));

    private void OnHistoryChanged() => Dispatcher.BeginInvoke(() =>
    {
        var items = _history.FilteredItems;
        HistoryList.ItemsSource = items;
        CountLabel.Text = items.Count == 0
            ? SettingsWindowTexts.HistoryEmptyLabel(_history.ScopedCount > 0, _russian)
            : SettingsWindowTexts.HistoryCountLabel(items.Count, _history.ScopedCount, _russian);
        DetailsText.Text = _settings.HistoryEnabled
            ? SettingsWindowTexts.HistorySelectCallHint(_russian)
            : SettingsWindowTexts.HistoryRecordingDisabledHint(_russian);
    });
}
