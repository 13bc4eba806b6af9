using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AccessPolicy;
using App.Updates;
using Autodesk.Revit.ApplicationServices;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Revit;
using Lormetra.ModelGuard.Commands;
using Lormetra.ModelGuard.Mcp.Hosting;
using Nice3point.Revit.Extensions.UI;
using Nice3point.Revit.Toolkit.External;

namespace Lormetra.ModelGuard;

/// <summary>
///     Application entry point: services, the failure definitions, the ribbon (status button that
///     opens the hub, agent mode), configuration and policy guards, and the AI agent server.
/// </summary>
public class ModelGuardApplication : ExternalApplication
{
    private const string AppStoreMarkerFileName = "Lormetra.ModelGuard.appstore";

    /// <summary>Revit agent mode controller.</summary>
    internal static AgentModeController? AgentMode { get; private set; }

    /// <summary>True when this is an App Store build (marker file present); update checks are then skipped.</summary>
    internal static bool IsAppStorePackage { get; private set; }

    private AddInApplication? _addIn;
    private CancellationTokenSource? _updateLauncherCts;
    private McpHost? _mcpHost;

    public override void OnStartup()
    {
        Host.Start(Application.ControlledApplication.VersionNumber);
        IsAppStorePackage = IsAppStoreBuild();

        // The texts follow the host's UI language unless the user chose one in the hub; policy names
        // and modes are translated through the same provider.
        var localization = Host.GetService<ILocalizationService>();
        localization.SetEnabled(Application.ControlledApplication.Language == LanguageType.Russian);
        PolicyContext.CustomTranslator = localization;

        // The policies start on their own: a failure is logged and the ribbon and agent server
        // still start.
        try
        {
            _addIn = Host.GetService<AddInApplication>();
            _addIn.Start(Application);
            _addIn.SubscribeIdling(Application);
        }
        catch (Exception ex)
        {
            ErrorReporter.GetLogger().Error(ex, "ModelGuard policies could not start");
        }

        CreateRibbon();

        // App Store builds get the ribbon button alone.
        if (!IsAppStorePackage)
        {
            _mcpHost = ModelGuardMcpServer.Start(Application);
            AddAgentModeButton();
        }

        StartUpdateCheck();

        // The host accepts failure definitions only while add-ins start; the updaters post them
        // only once a change is made.
        LevelGridDeletionUpdater.RegisterFailureDefinition();
        LinkedElementUpdater.RegisterFailureDefinition();
    }

    public override void OnShutdown()
    {
        // Cancelling ends the pending 30 second wait without launching the updater.
        _updateLauncherCts?.Cancel();
        _updateLauncherCts?.Dispose();
        _updateLauncherCts = null;
        _mcpHost?.Stop();
        _addIn?.Stop();
        Host.GetService<ConnectionStatusButton>().Release();
        AgentMode?.Dispose();
        AgentMode = null;
    }

    private void AddAgentModeButton()
    {
        AgentMode = McpRevitHost.AddAgentModeButton(
            Application,
            new AgentModeOptions("modelguard", typeof(AgentModeCommand), typeof(AgentModeAvailability))
            {
                TabName = "Lormetra",
                SettingsCommandType = typeof(AgentModeSettingsCommand),
                AdapterLocations = AiAgentSetup.DevelopmentAdapterLocations(),
            });
    }

    /// <summary>
    ///     Starts the external update manager 30 seconds after startup, on a direct build with
    ///     update checks on and the update manager installed; it never blocks the start.
    /// </summary>
    private void StartUpdateCheck()
    {
        try
        {
            if (IsAppStorePackage || !new UiPreferencesStore(null).LoadUpdateChecksEnabled() || !UpdateChecks.IsInstalled()) return;
            _updateLauncherCts = new CancellationTokenSource();
            _ = UpdateChecks.ScheduleLaunchUpdater(Process.GetCurrentProcess().Id, Host.GetService<ILocalizationService>().IsReady(),
                _updateLauncherCts.Token);
        }
        catch (Exception ex)
        {
            ErrorReporter.GetLogger().Warning(ex, "Update check could not start; ModelGuard works without it");
        }
    }

    private void CreateRibbon()
    {
        var panel = IsAppStorePackage
            ? Application.CreatePanel("Lormetra.ModelGuard")
            : Application.CreatePanel("ModelGuard", "Lormetra");
        var button = panel.AddPushButton<OpenHubCommand>("Model\nGuard");
        try
        {
            // Icons and tooltip follow the configuration state from here on.
            Host.GetService<ConnectionStatusButton>().Initialize(button, Application);
        }
        catch (Exception ex)
        {
            ErrorReporter.GetLogger().Error(ex, "ModelGuard status button could not show its state");
        }
    }

    private static bool IsAppStoreBuild()
    {
        try
        {
            var dir = Path.GetDirectoryName(typeof(ModelGuardApplication).Assembly.Location);
            return !string.IsNullOrEmpty(dir) && File.Exists(Path.Combine(dir!, AppStoreMarkerFileName));
        }
        catch
        {
            return false;
        }
    }
}
