using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Connect;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Logging;
using Lormetra.Mcp.Testing;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// The single place a Revit plugin mounts Lormetra.Mcp.
    /// </summary>
    public static class McpRevitHost
    {
        /// <summary>The ribbon panel the Agent Mode button lives on: the same name in every Lormetra plugin, so exactly one Agent Mode button exists.</summary>
        public const string AgentModePanelName = "Agent Mode";

        /// <summary>
        /// Builds a fully mounted host on Revit's thread. Revit's version, build and language
        /// fill only the options the plugin left empty.
        /// The caller owns the result: dispose it in OnShutdown.
        /// </summary>
        /// <exception cref="ArgumentNullException">A required input is missing.</exception>
        public static McpHost Create(UIControlledApplication application, McpHostOptions options)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            var controlled = application.ControlledApplication;
            // The ??= assignments fill only options the plugin left null; values it set are kept.
            options.RevitVersion ??= controlled.VersionNumber;
            options.RevitBuild ??= controlled.VersionBuild;
            options.RevitLanguage ??= controlled.Language.ToString();

            var host = new McpHost(options, new RevitDispatcher(options.PluginId));

            host.AddLibraryTool(new LormetraGetContextTool());
            host.AddLibraryTool(new LormetraListViewsTool());
            host.AddLibraryTool(new LormetraOpenViewTool());
            host.AddLibraryTool(new LormetraZoomToElementsTool());
            host.AddLibraryTool(new LormetraZoomTool());
            host.AddLibraryTool(new LormetraViewFrameTool());
            host.AddLibraryTool(new LormetraStageTool());
            if (options.AllowViewTempTool)
                host.AddLibraryTool(new LormetraViewTempTool(new ViewTempState()));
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
            host.AddLibraryTool(new LormetraDevEventsTool(RevitEventLog.Attach(host, application, options.AllowDevelopmentTools)));
            host.AddLibraryTool(new LormetraDevThrowTool());
            // The lifecycle disposes the dialog and fingerprint tools at shutdown only when
            // development tools are allowed; otherwise they are registered but not disposed here.
            if (options.AllowDevelopmentTools)
                host.AddLifecycle(
                    () => { },
                    () =>
                    {
                        devDialog.Dispose();
                        devFingerprint.Dispose();
                    });
            return host;
        }

        /// <summary>
        /// Puts the Agent Mode button on the ribbon tab the options name, in the panel that
        /// every Lormetra plugin shares: the panel with this name, so exactly one Agent Mode button
        /// exists and whichever plugin loads first owns it. The command and the availability
        /// classes are the plugin's, named by the options; this method owns only the ribbon
        /// button. The caller owns the result.
        /// </summary>
        /// <exception cref="ArgumentNullException">A required input is missing.</exception>
        /// <remarks>
        /// The button is best effort: when the ribbon has no place for it, when another Lormetra
        /// plugin already owns the panel, or when the adapter is not installed, the method
        /// logs why and returns null, and the plugin keeps working without it.
        /// </remarks>
        public static AgentModeController AddAgentModeButton(UIControlledApplication application, AgentModeOptions options)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            int processId;
            using (var current = Process.GetCurrentProcess())
                processId = current.Id;
            var log = new McpLogger(
                options.Log,
                McpFileLog.ForPlugin(McpFileLog.DefaultDirectory, options.PluginId, processId, () => DateTimeOffset.Now));

            try
            {
                // Revit loads the command and the availability class from the single assembly path
                // given in the button data, so classes in different assemblies could not both be
                // found.
                if (options.AvailabilityType.Assembly != options.CommandType.Assembly)
                {
                    log.Warning("AgentModeButton", "Agent Mode command and availability classes must be in one assembly; no button");
                    return null;
                }

                var connection = new AiAgentConnection(new AiAgentConnectionOptions
                {
                    AdapterLocations = options.AdapterLocations,
                    Log = options.Log,
                });
                // Without the adapter executable an agent cannot connect, so the button is not
                // offered at all.
                if (connection.FindAdapter() == null)
                {
                    log.Info("AgentModeButtonSkipped", "Lormetra.Mcp.Adapter.exe is not installed (AI agents not chosen in the installer); no Agent Mode button");
                    return null;
                }

                var tab = options.TabName;
                if (tab != null)
                {
                    try
                    {
                        // Revit throws when the tab already exists, for instance when another
                        // plugin created it; that is the normal case, so it is only logged.
                        application.CreateRibbonTab(tab);
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException)
                    {
                        log.Debug("AgentModeButton", "Ribbon tab {Tab} exists", tab);
                    }
                }

                var existing = tab == null ? application.GetRibbonPanels() : application.GetRibbonPanels(tab);
                // The first plugin to create the panel owns the button; later plugins find it by
                // name and step back.
                if (existing.Any(p => p.Name == AgentModePanelName))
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
                catch (Autodesk.Revit.Exceptions.ArgumentException exception)
                {
                    log.Info("AgentModeButton", "Agent Mode panel not created ({Message}): another Lormetra plugin owns the button", exception.Message);
                    return null;
                }
                var modelPanel = AgentModeRibbon.Find(AgentModePanelName, log);

                // A zero-width space gives an empty-looking title, since the panel title is left
                // visible otherwise.
                panel.Title = tab == null ? "Lormetra" : "\u200B"; // on a shared tab the panel names the plugin; on its own tab it shows no headline
                var executable = options.CommandType.Assembly.Location;
                var russian = application.ControlledApplication.Language == Autodesk.Revit.ApplicationServices.LanguageType.Russian;
                var data = new PushButtonData("LormetraAgentMode", "Agent\nMode", executable, options.CommandType.FullName)
                {
                    AvailabilityClassName = options.AvailabilityType.FullName,
                };
                // The cast holds because a PushButtonData always yields a PushButton.
                var button = (PushButton)panel.AddItem(data);

                var settingsType = options.SettingsCommandType;
                if (settingsType != null)
                {
                    if (settingsType.Assembly == options.CommandType.Assembly)
                    {
                        // Everything added after AddSlideOut goes into the panel's slide-out, not
                        // the main row.
                        panel.AddSlideOut();
                        var wheel = new PushButtonData(
                            "LormetraAgentModeSettings",
                            AgentModeTexts.SettingsSlideOutCaption(russian),
                            executable,
                            settingsType.FullName)
                        {
                            AvailabilityClassName = options.AvailabilityType.FullName,
                            LargeImage = AgentModeIcons.CreateSettings(32),
                            Image = AgentModeIcons.CreateSettings(16),
                            ToolTip = AgentModeTexts.SettingsSlideOutToolTip(russian),
                        };
                        panel.AddItem(wheel);
                    }
                    else
                    {
                        log.Warning("AgentModeButton", "Settings command must be in the same assembly as CommandType; slide-out skipped");
                    }
                }

                var controller = new AgentModeController(button, options, connection, AgentModeFile.Default(), log, russian);
                // The first Refresh sets the button state at startup; the second, after
                // initialization, runs once the ribbon and the application are fully ready.
                controller.Refresh();
                // Once the application is initialized, the panel is moved first on its tab
                // and the controller refreshed.
                application.ControlledApplication.ApplicationInitialized +=
                    (s, args) =>
                    {
                        AgentModeRibbon.MoveFirst(modelPanel, tab != null, log);
                        controller.Refresh();
                    };
                log.Info("AgentModeButton", "Agent Mode button created by {Plugin}", options.PluginId);
                return controller;
            }
            catch (Exception exception)
            {
                log.Error("AgentModeButton", exception, "Agent Mode button could not be created; the plugin works without it");
                return null;
            }
        }

        /// <summary>Mounts self-tests on the host produced by <see cref="Create"/>, each behind Revit's own isolation.</summary>
        /// <exception cref="ArgumentNullException">A required input is missing.</exception>
        public static void AddSelfTests(McpHost host, IEnumerable<SelfTestScenario> scenarios)
        {
            if (host == null)
                throw new ArgumentNullException(nameof(host));

            host.AddSelfTests(scenarios, new RevitSelfTestIsolation());
        }
    }

    /// <summary>
    /// Observes the model's change stream for one document and keeps an ordered log of it.
    /// The caller owns the watch and reads the result when the scope ends.
    /// </summary>
    internal sealed class ModelWatch : IDisposable
    {
        private readonly ModelChangeLog _log = new ModelChangeLog();
        private readonly Document _document;
        private readonly bool _modifiedBefore;
        private bool _disposed;

        public ModelWatch(Document document)
        {
            _document = document;
            // Captured at construction so the result can tell whether the document was already
            // unsaved before the watched scope began.
            _modifiedBefore = document.IsModified;
            document.Application.DocumentChanged += OnChanged;
        }

        /// <summary>The changes observed so far, in the order Revit reported them.</summary>
        public ModelWatchResult Result()
        {
            return _log.Result(_modifiedBefore, _document.IsModified);
        }

        public void Dispose()
        {
            // Disposing twice must not unsubscribe twice; the flag makes the second call do
            // nothing.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _document.Application.DocumentChanged -= OnChanged;
        }

        private static TransactionOutcome Outcome(UndoOperation operation)
        {
            switch (operation)
            {
                case UndoOperation.TransactionRolledBack:
                    return TransactionOutcome.RolledBack;
                case UndoOperation.TransactionGroupRolledBack:
                    return TransactionOutcome.GroupRolledBack;
                case UndoOperation.TransactionUndone:
                    return TransactionOutcome.Undone;
                case UndoOperation.TransactionRedone:
                    return TransactionOutcome.Redone;
                // Any operation other than the four listed, including plain commits, counts as
                // committed.
                default:
                    return TransactionOutcome.Committed;
            }
        }

        private void OnChanged(object sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
        {
            // DocumentChanged is raised for every open document, so changes to other documents are
            // ignored to keep the log to the watched one.
            if (!Equals(_document, e.GetDocument()))
            {
                return;
            }

            _log.Record(
                Outcome(e.Operation),
                e.GetTransactionNames(),
                e.GetAddedElementIds().Concat(e.GetModifiedElementIds()).Concat(e.GetDeletedElementIds()).Select(RevitIds.ToLong));
        }
    }

    /// <summary>
    /// The one place a tool changes the model: each change runs in its own transaction
    /// group, which is assimilated into Revit's undo stack or, on a dry run, rolled back.
    /// </summary>
    public static class RevitChange
    {
        /// <summary>
        /// Runs <paramref name="change"/> inside its own transaction group and either
        /// assimilates it into Revit's undo stack or, on a dry run, rolls it back.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Revit did not start the group.</exception>
        /// <exception cref="System.ArgumentNullException">A required input is missing.</exception>
        public static T Run<T>(Document document, string undoName, bool dryRun, Func<T> change)
        {
            return Run(document, undoName, dryRun, change, new ChangeReport());
        }

        /// <summary>
        /// Runs <paramref name="change"/> like the four-argument overload and also records, in
        /// <paramref name="report"/>, the warnings Revit raises, which are then dismissed, the
        /// errors, which roll the change back, and a note when a dry run inspects a workshared model.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">A required input is missing.</exception>
        /// <exception cref="System.InvalidOperationException">Revit did not start the group.</exception>
        public static T Run<T>(Document document, string undoName, bool dryRun, Func<T> change, ChangeReport report)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            if (change == null)
                throw new ArgumentNullException(nameof(change));
            if (report == null)
                throw new ArgumentNullException(nameof(report));
            // A dry run still starts transactions, so on a workshared model the touched elements
            // get checked out; the note warns that rolling back does not return them.
            if (dryRun && document.IsWorkshared)
            {
                report.WorksharingNote =
                    "Workshared model: Revit checks out the inspected elements during a dry run, and they stay checked out until the user synchronizes.";
            }

            var application = document.Application;
            // The handler is attached for the whole run and removed in the finally, so failures
            // from other documents or later commands are not collected; Collect also filters by
            // document, since the event is application-wide.
            EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs> handle = (s, e) => Collect(document, report, e);
            application.FailuresProcessing += handle;
            try
            {
                return RunInGroup(document, undoName, dryRun, change);
            }
            finally
            {
                application.FailuresProcessing -= handle;
            }
        }

        private static T RunInGroup<T>(Document document, string undoName, bool dryRun, Func<T> change)
        {
            // Revit refuses transactions on a read-only document, so starting a group would fail;
            // the change is expected not to modify the model here.
            if (document.IsReadOnly)
            {
                // A read-only document gets no group: the change runs as it is.
                return change();
            }
            using (var group = new TransactionGroup(document, undoName))
            {
                if (group.Start() != TransactionStatus.Started)
                {
                    throw new InvalidOperationException("Could not start a transaction group in document '" + document.Title + "'.");
                }

                try
                {
                    // Any transactions the change starts commit inside this group; only the group
                    // decides whether they reach the undo stack as one step named undoName or
                    // vanish on a dry run.
                    var result = change();
                    if (dryRun)
                    {
                        group.RollBack();
                    }
                    else
                    {
                        // Assimilate merges the inner transactions into a single undo entry, so
                        // the user undoes the whole tool call at once.
                        group.Assimilate();
                    }

                    return result;
                }
                finally
                {
                    // Reached when change() throws before RollBack or Assimilate: the group is
                    // still open, and leaving it open would keep the document in a transaction
                    // after the method returns.
                    if (group.HasStarted() && !group.HasEnded())
                    {
                        group.RollBack();
                    }
                }
            }
        }

        private static void Collect(Document document, ChangeReport report, Autodesk.Revit.DB.Events.FailuresProcessingEventArgs e)
        {
            try
            {
                var accessor = e.GetFailuresAccessor();
                if (accessor == null || !Equals(document, accessor.GetDocument()))
                {
                    return;
                }

                var blocking = false;
                foreach (var failure in accessor.GetFailureMessages())
                {
                    // Warnings are recorded and then deleted so Revit shows no dialog and the
                    // transaction commits; anything more severe is kept and forces a rollback
                    // below.
                    if (failure.GetSeverity() == FailureSeverity.Warning)
                    {
                        report.AddWarning(failure.GetDescriptionText());
                        accessor.DeleteWarning(failure);
                        continue;
                    }

                    report.AddError(failure.GetDescriptionText());
                    blocking = true;
                }

                if (blocking)
                {
                    var options = accessor.GetFailureHandlingOptions();
                    // Clearing after rollback discards the failure messages, so Revit does not
                    // post them to the user after the change has already been reported as failed.
                    options.SetClearAfterRollback(true);
                    accessor.SetFailureHandlingOptions(options);
                    // Rolling back rather than letting Revit resolve the error keeps the model
                    // unchanged and leaves the errors in the report for the caller.
                    e.SetProcessingResult(FailureProcessingResult.ProceedWithRollBack);
                }
            }
            catch (Exception exception)
            {
                // The report says that its account of warnings and failures is incomplete.
                report.AddError("Lormetra.Mcp could not read a Revit failure: " + exception.Message);
            }
        }
    }

    /// <summary>Runs its delegates on Revit's UI thread.</summary>
    internal sealed class RevitDispatcher : IMcpDispatcher, IExternalEventHandler
    {
        private readonly string _name;
        private readonly ExternalEvent _event;
        private McpJobQueue _queue;

        public RevitDispatcher(string pluginId)
        {
            // The plugin id keeps the event name distinct when several plugins host their own
            // dispatcher.
            _name = "Lormetra.Mcp " + pluginId;
            // ExternalEvent.Create has to be called in a valid Revit API context, which is why
            // Create must run on Revit's thread.
            _event = ExternalEvent.Create(this);
        }

        public void Attach(McpJobQueue queue)
        {
            _queue = queue;
        }

        public void RequestRun()
        {
            // Raise only queues a request; Revit calls Execute later on its UI thread when it is
            // idle. Denied and TimedOut mean no Execute will follow, so the caller is told rather
            // than waiting.
            var request = _event.Raise();
            switch (request)
            {
                case ExternalEventRequest.Denied:
                case ExternalEventRequest.TimedOut:
                    throw new InvalidOperationException("Revit did not accept the external event: " + request);
                default:
                    return;
            }
        }

        public void Execute(UIApplication app)
        {
            // Jobs queued before Attach are not run; with no queue attached the raised event does
            // nothing.
            _queue?.RunPending(new RevitToolContext(app));
        }

        public string GetName()
        {
            return _name;
        }
    }
}
