using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using HiddenReasons;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Revit;
using Lormetra.WhyHidden.Commands;
using Lormetra.WhyHidden.Mcp;
using Microsoft.Extensions.DependencyInjection;
using Nice3point.Revit.Extensions.UI;
using Nice3point.Revit.Toolkit.External;
using Serilog;
using Strings;

namespace Lormetra.WhyHidden;

/// <summary>
///     Application entry point.
/// </summary>
public class Application : ExternalApplication
{
    private const string AppStoreMarkerFileName = "Lormetra.WhyHidden.appstore";

    /// <summary>Revit agent mode controller.</summary>
    internal static AgentModeController? AgentMode { get; private set; }

    /// <summary>Revit version number captured at startup.</summary>
    internal static string? RevitVersionNumber { get; private set; }

    /// <summary>True when this is an App Store build (marker file present). The update
    /// check is suppressed for App Store builds.</summary>
    internal static bool IsAppStorePackage { get; private set; }

    /// <summary>
    ///     OnStartup is called once per Revit session when the plugin is loaded.
    ///     Hook up ribbon, services and events here.
    /// </summary>
    public override void OnStartup()
    {
        // The host is started first because every later step resolves services from it, and
        // GetService throws until Start has run.
        Host.Start();
        RevitVersionNumber = Application.ControlledApplication.VersionNumber;
        var appStore = IsAppStoreBuild();
        IsAppStorePackage = appStore;

        // The agent mode button and the agent server are added only on direct builds; App Store
        // builds get the ribbon button alone.
        if (!appStore) AddAgentModeButton();

        CreateRibbon(appStore);

        // A failure here is logged and swallowed, so the ribbon already created stays usable.
        if (!appStore) StartMcpServer();

        StartUpdateCheck(appStore);
    }

    // Direct update checker — active only outside the App Store.
    private UpdateScheduler? _updates;
    private CancellationTokenSource? _updateLauncherCts;
    private bool _idlingHooked;

    /// <summary>
    ///     OnShutdown is called once per Revit session when the plugin is about to be unloaded.
    ///     Tear down the direct update checker and the AI agent host.
    /// </summary>
    public override void OnShutdown()
    {
        // Idling is unhooked before the scheduler is disposed, so OnIdling never runs against a
        // disposed scheduler.
        UnhookIdling();
        // Cancelling makes the pending 30 second delay throw OperationCanceledException, which the
        // launcher treats as a normal exit.
        _updateLauncherCts?.Cancel();
        _updateLauncherCts?.Dispose();
        _updateLauncherCts = null;
        _updates?.Dispose();
        _updates = null;
        _mcpHost?.Stop();
        AgentMode?.Dispose();
        AgentMode = null;
    }

    private void AddAgentModeButton()
    {
        AgentMode = McpRevitHost.AddAgentModeButton(
            Application,
            new AgentModeOptions("whyhidden",
                typeof(AgentModeCommand), typeof(AgentModeAvailability))
            {
                TabName = "Lormetra",
                SettingsCommandType = typeof(AgentModeSettingsCommand),
                AdapterLocations = AiAgentSetup.DevelopmentAdapterLocations(),
                Log = new SerilogMcpLog(Host.GetService<ILogger>()),
            });
    }

    /// <summary>The embedded AI agent host.</summary>
    private McpHost? _mcpHost;

    private void StartMcpServer()
    {
        var logger = Host.GetService<ILogger>();
        try
        {
            var version = typeof(Application).Assembly.GetName().Version;
            var mcpHost = McpRevitHost.Create(Application, new McpHostOptions(
                "whyhidden", "Lormetra.WhyHidden", version?.ToString(3) ?? "unknown")
            {
                Log = new SerilogMcpLog(logger),
            });
            mcpHost.AddTool(new DiagnoseVisibilityTool(Host.GetService<DiagnosticService>()));
            mcpHost.AddTool(new ApplyFixTool(Host.GetService<DiagnosticService>(),
                Host.GetService<FixService>()));
            mcpHost.Start();
            _mcpHost = mcpHost;
        }
        catch (Exception ex)
        {
            logger.Error(ex, "AI agent server could not start; WhyHidden works without it");
        }
    }

    /// <summary>
    ///     Direct update checker. Runs only on a direct (non-Store) build with update
    ///     checks enabled.
    /// </summary>
    private void StartUpdateCheck(bool appStore)
    {
        var logger = Host.GetService<ILogger>();
        try
        {
            // App Store builds and disabled update checks skip the check.
            if (appStore || !UpdatePreferences.UpdateChecksEnabled) return;

            // When the external updater is installed it takes over and the in-process scheduler is
            // never created, so _updates stays null and Idling is not hooked.
            if (UpdaterLauncher.IsInstalled())
            {
                _updateLauncherCts = new CancellationTokenSource();
                var launcherToken = _updateLauncherCts.Token;
                // The Revit process id is passed on to the updater launcher.
                var revitPid = Process.GetCurrentProcess().Id;
                var useRussian = UpdatePreferences.UseRussian;
                // Fire and forget: the task catches its own exceptions, so nothing is observed
                // here.
                _ = LaunchExternalUpdateManagerAfterDelayAsync(revitPid, useRussian, logger, launcherToken);
                return;
            }

            var currentVersion = typeof(Application).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
            var revitVersion = Application.ControlledApplication.VersionNumber;
            _updates = new UpdateScheduler(
                "Lormetra.WhyHidden",
                msg => logger.Debug(msg));
            // The check runs in the background; its result is collected later from the Idling
            // handler on Revit's UI thread.
            _updates.RunCheck(currentVersion, revitVersion, true);

            // The flag is set right after hooking so UnhookIdling removes the handler exactly
            // once.
            Application.Idling += OnIdling;
            _idlingHooked = true;
        }
        catch (Exception ex)
        {
            // The update check is an optional convenience — never block plugin startup.
            logger.Warning(ex, "Update check could not start; WhyHidden works without it");
        }
    }

    private static async Task LaunchExternalUpdateManagerAfterDelayAsync(
        int revitPid,
        bool useRussian,
        ILogger logger,
        CancellationToken ct)
    {
        try
        {
            // Launch is held back 30 seconds after startup; cancellation from OnShutdown ends the
            // wait without launching.
            await Task.Delay(TimeSpan.FromSeconds(30), ct).ConfigureAwait(false);
            UpdaterLauncher.LaunchVersioned(
                revitPid,
                useRussian,
                msg => logger.Debug(msg));
        }
        catch (OperationCanceledException)
        {
            // Revit closed before the delayed launch — not an error.
        }
        catch (Exception ex)
        {
            logger.Warning(ex, StringTable.StringResource31());
        }
    }

    private void OnIdling(object? sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
    {
        // A null scheduler means shutdown already ran, so the handler just removes itself.
        var updates = _updates;
        if (updates is null)
        {
            UnhookIdling();
            return;
        }

        var found = updates.TakePending(out var sweepFinished);
        // Keeps polling on each Idling call until a result arrives or the sweep ends with nothing
        // found.
        if (found is null && !sweepFinished) return;

        // Unhooked before showing the dialog so a modal notice cannot cause a second, reentrant
        // notification.
        UnhookIdling();

        if (found?.Notice is not null && found.ShouldNotify)
            UpdateNoticeDialog.ShowNotice(updates, found.Notice);
    }

    private void UnhookIdling()
    {
        if (!_idlingHooked) return;

        _idlingHooked = false;
        Application.Idling -= OnIdling;
    }

    private void CreateRibbon(bool appStore)
    {
        // App Store builds put the panel on the Add-Ins tab; direct builds use the shared Lormetra
        // tab.
        var panel = appStore
            ? Application.CreatePanel("Lormetra.WhyHidden")
            : Application.CreatePanel("WhyHidden", "Lormetra");

        // Zero-width space keeps the panel title visually empty.
        panel.Title = "\u200B";

        panel.AddPushButton<WhyHiddenCommand>("Why\nHidden")
            .SetImage("/Lormetra.WhyHidden;component/Resources/Icons/RibbonIcon16.png")
            .SetLargeImage("/Lormetra.WhyHidden;component/Resources/Icons/RibbonIcon32.png")
            .SetToolTip("Determine why the selected element is hidden on the active view.")
            .SetContextualHelp(new ContextualHelp(ContextualHelpType.ChmFile, "https://plugin-help.example"));
    }

    private static bool IsAppStoreBuild()
    {
        try
        {
            // Assembly.Location can be empty, for example when loaded from bytes; that case counts
            // as a direct build.
            var dir = Path.GetDirectoryName(typeof(Application).Assembly.Location);
            return !string.IsNullOrEmpty(dir) &&
                   File.Exists(Path.Combine(dir!, AppStoreMarkerFileName));
        }
        catch
        {
            // Any I/O or security failure while probing counts as a direct build.
            return false;
        }
    }
}
