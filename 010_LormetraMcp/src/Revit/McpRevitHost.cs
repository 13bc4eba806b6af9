/*
 * Builds the Revit side of the MCP host and its ribbon entry point. Create fills unset Revit
 * version, build and language options from the running application and builds a host around an
 * external-event dispatcher. It then registers the library tools and, when allowed, the event log
 * and cleanup for the development tools. AddAgentModeButton places at most one Agent Mode button
 * per ribbon location for every plugin that calls it, and returns a controller that refreshes the
 * button now and again once Revit finishes initializing. AddSelfTests attaches scenarios that run
 * under rollback isolation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Logging;
using Lormetra.Mcp.Testing;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    public static class McpRevitHost
    {
        public static McpHost Create(UIControlledApplication application, McpHostOptions options)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            if (options == null) throw new ArgumentNullException(nameof(options));

            var controlled = application.ControlledApplication;
            // Only unset values are filled, so a caller can set version, build or language before
            // calling; this must happen before the host is built from these options.
            options.RevitVersion = options.RevitVersion ?? controlled.VersionNumber;
            options.RevitBuild = options.RevitBuild ?? controlled.VersionBuild;
            options.RevitLanguage = options.RevitLanguage ?? controlled.Language.ToString();

            // Tool calls reach Revit through this dispatcher's external event, which runs queued
            // jobs on the Revit API thread.
            var host = new McpHost(options, new RevitDispatcher(options.PluginId));
            host.AddLibraryTool(new LormetraGetContextTool());
            host.AddLibraryTool(new LormetraListViewsTool());
            host.AddLibraryTool(new LormetraOpenViewTool());
            host.AddLibraryTool(new LormetraZoomToElementsTool());
            host.AddLibraryTool(new LormetraZoomTool());
            host.AddLibraryTool(new LormetraViewFrameTool());
            host.AddLibraryTool(new LormetraStageTool());
            // The temporary-view tool is opt-in and gets its own state object; without the option
            // it is not registered.
            if (options.AllowViewTempTool) host.AddLibraryTool(new LormetraViewTempTool(new ViewTempState()));
            // The snapshot store comes from the host and must exist before the snapshot tool that
            // reads it is created.
            var snapshots = host.UseSnapshots();
            host.AddLibraryTool(new LormetraSnapshotTool(snapshots, SnapshotLimits.Default));
            host.AddLibraryTool(new LormetraDevNewModelTool());
            host.AddLibraryTool(new LormetraDevOpenModelTool());
            host.AddLibraryTool(new LormetraDevSaveTool());
            host.AddLibraryTool(new LormetraDevBlockTool());
            host.AddLibraryTool(new LormetraDevExitTool());
            var devDialog = new LormetraDevDialogTool();
            host.AddLibraryTool(devDialog);
            host.AddLibraryTool(new LormetraDevViewProbeTool());
            host.AddLibraryTool(new LormetraDevPaneProbeTool());
            var devFingerprint = new LormetraDevFingerprintTool();
            host.AddLibraryTool(devFingerprint);
            // An event ring is returned whether or not development tools are allowed, and it is
            // filled only when they are, so the events tool below is registered either way.
            var events = RevitEventLog.Attach(host, application, options.AllowDevelopmentTools);
            host.AddLibraryTool(new LormetraDevEventsTool(events));
            host.AddLibraryTool(new LormetraDevThrowTool());
            // Only with development tools allowed does host shutdown dispose the dialog and
            // fingerprint tools; the start action does nothing.
            if (options.AllowDevelopmentTools)
                host.AddLifecycle(() => { }, () =>
                {
                    devDialog.Dispose();
                    devFingerprint.Dispose();
                });
            return host;
        }

        /// <summary>
        /// Panel name is also the ownership marker: whichever Lormetra plugin creates this panel
        /// first owns the button, and the others back off.
        /// </summary>
        public const string AgentModePanelName = "Agent Mode";

        public static AgentModeController AddAgentModeButton(UIControlledApplication application, AgentModeOptions options)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            if (options == null) throw new ArgumentNullException(nameof(options));
            int pid;
            using (var p = System.Diagnostics.Process.GetCurrentProcess()) { pid = p.Id; }
            var log = new McpLogger(options.Log, McpFileLog.ForPlugin(McpFileLog.DefaultDirectory, options.PluginId, pid, () => DateTimeOffset.Now));
            try
            {
                // One PushButtonData takes a single assembly path, taken from CommandType, and
                // resolves the availability class name in it, so the two types must share an
                // assembly.
                if (options.AvailabilityType.Assembly != options.CommandType.Assembly)
                {
                    log.Warning("AgentModeButton",
                        "Agent Mode command and availability classes must be in one assembly; no button");
                    return null;
                }
                // The connection is used here as a probe and is later handed to the controller;
                // with no adapter found, no button is made.
                var probe = new Connect.AiAgentConnection(new Connect.AiAgentConnectionOptions
                {
                    AdapterLocations = options.AdapterLocations, Log = options.Log
                });
                if (probe.FindAdapter() == null)
                {
                    log.Info("AgentModeButtonSkipped",
                        "Lormetra.Mcp.Adapter.exe is not installed (AI agents not chosen in the installer); no Agent Mode button");
                    return null;
                }
                string tab = options.TabName;
                if (tab != null)
                {
                    // Creating a tab that already exists throws ArgumentException; that case is
                    // logged and the existing tab is used.
                    try { application.CreateRibbonTab(tab); }
                    catch (Autodesk.Revit.Exceptions.ArgumentException) { log.Debug("AgentModeButton", "Ribbon tab {Tab} exists", tab); }
                }
                bool Owned(RibbonPanel p) => p.Name == AgentModePanelName;
                // With no tab name the panel goes on the Add-Ins tab. If a panel with this name is
                // already there, another caller owns the button and this one returns null.
                if ((tab == null ? application.GetRibbonPanels(Tab.AddIns) : application.GetRibbonPanels(tab)).Any(Owned))
                {
                    log.Debug("AgentModeButton", "Agent Mode panel exists: another Lormetra plugin owns the button");
                    return null;
                }
                RibbonPanel panel;
                try
                {
                    panel = tab == null
                        ? application.CreateRibbonPanel(AgentModePanelName)
                        : application.CreateRibbonPanel(tab, AgentModePanelName);
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException e)
                {
                    // A failed panel creation with ArgumentException is treated as the same
                    // ownership conflict as the check above.
                    log.Info("AgentModeButton",
                        "Agent Mode panel not created ({Message}): another Lormetra plugin owns the button", e.Message);
                    return null;
                }
                // The panel is looked up by name for the later move to the front of the ribbon,
                // before its title is changed.
                var modelPanel = AgentModeRibbon.Find(AgentModePanelName, log);
                // The visible caption is used only on the Add-Ins tab; a custom tab gets the
                // escaped one-character title instead.
                panel.Title = tab == null ? "Lormetra" : "\u200b";
                var assemblyPath = options.CommandType.Assembly.Location;
                // Texts for the settings entry and the controller follow Revit's UI language:
                // Russian or the default.
                bool russian = application.ControlledApplication.Language == Autodesk.Revit.ApplicationServices.LanguageType.Russian;
                var data = new PushButtonData("LormetraAgentMode", "Agent\nMode", assemblyPath, options.CommandType.FullName)
                {
                    AvailabilityClassName = options.AvailabilityType.FullName
                };
                var button = (PushButton)panel.AddItem(data);
                // The settings button is optional and sits in the panel's slide-out; a settings
                // command from another assembly only logs a warning, and the main button stays.
                if (options.SettingsCommandType != null)
                {
                    if (options.SettingsCommandType.Assembly != options.CommandType.Assembly)
                        log.Warning("AgentModeButton",
                            "Settings command must be in the same assembly as CommandType; slide-out skipped");
                    else
                    {
                        panel.AddSlideOut();
                        var settings = new PushButtonData("LormetraAgentModeSettings",
                            Connect.AgentModeTexts.SettingsSlideOutCaption(russian),
                            assemblyPath, options.SettingsCommandType.FullName)
                        {
                            AvailabilityClassName = options.AvailabilityType.FullName,
                            LargeImage = Connect.AgentModeIcons.CreateSettings(32),
                            Image = Connect.AgentModeIcons.CreateSettings(16),
                            ToolTip = Connect.AgentModeTexts.SettingsSlideOutToolTip(russian)
                        };
                        panel.AddItem(settings);
                    }
                }
                // Refresh runs once now and again after ApplicationInitialized, where the panel is
                // also moved first; tab != null tells the move whether a custom tab is used.
                var controller = new AgentModeController(button, options, probe, Connect.AgentModeFile.Default(), log, russian);
                controller.Refresh();
                application.ControlledApplication.ApplicationInitialized += (_, __) =>
                {
                    AgentModeRibbon.MoveFirst(modelPanel, tab != null, log);
                    controller.Refresh();
                };
                log.Info("AgentModeButton", "Agent Mode button created by {Plugin}", options.PluginId);
                return controller;
            }
            catch (Exception e)
            {
                // Any failure while building the button is logged and yields null, so the plugin
                // loads without the button.
                log.Error("AgentModeButton", e, "Agent Mode button could not be created; the plugin works without it");
                return null;
            }
        }

        public static void AddSelfTests(McpHost host, IEnumerable<SelfTestScenario> scenarios)
        {
            if (host == null) throw new ArgumentNullException(nameof(host));
            // Scenarios run through the Revit isolation, which runs a scenario body inside a
            // transaction group that is rolled back afterwards.
            host.AddSelfTests(scenarios, new RevitSelfTestIsolation());
        }
    }
}
