/*
 * Runs the add-in's lifecycle. Start sets up the document guard and the refreshable component,
 * builds an initial connection snapshot and applies it, then starts the client-state publisher and
 * the configuration poller. Stop takes these down in close to reverse order. The initial snapshot
 * is NotConfigured when no connection is configured, and SafeMode when loading the configuration
 * throws. A separate idle-time prompt can be subscribed; on its first idle event it offers to
 * launch an external initial-configuration program, but only while the applied state is still
 * NotConfigured.
 */
using System;
using AccessPolicy;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Enforcement;

namespace App.Updates
{
    public sealed class AddInApplication
    {
        private ConnectionService connectionService;
        private ConfigurationService configurationService;
        private ConfigurationApplier configurationApplier;
        private IRefreshable refreshable;
        private DocumentGuard documentGuard;
        private ClientStatePublisher statePublisher;
        private ConfigurationPoller configurationPoller;
        private ILocalizationService localization;
        /// <summary>
        /// _promptApplication and _idlingPromptHandler are set together by SubscribeIdling and
        /// cleared together by DetachPromptOnIdle; a non-null handler means the prompt is attached.
        /// </summary>
        private UIControlledApplication _promptApplication;
        private EventHandler<IdlingEventArgs> _idlingPromptHandler;

        public AddInApplication(
            ConnectionService connectionService,
            ConfigurationService configurationService,
            ConfigurationApplier configurationApplier,
            IRefreshable refreshable,
            DocumentGuard documentGuard,
            ClientStatePublisher statePublisher,
            ConfigurationPoller configurationPoller,
            ILocalizationService localization)
        {
            this.connectionService = connectionService;
            this.configurationService = configurationService;
            this.configurationApplier = configurationApplier;
            this.refreshable = refreshable;
            this.documentGuard = documentGuard;
            this.statePublisher = statePublisher;
            this.configurationPoller = configurationPoller;
            this.localization = localization;
        }

        public void Start(UIControlledApplication application)
        {
            this.documentGuard.Initialize(application);
            this.refreshable.Initialize();
            // The snapshot is applied before the publisher and poller are started, so neither
            // timer can run before the initial state is in place.
            ConnectionSnapshot initialResult = this.ConnectInitialConfiguration();
            this.configurationApplier.Apply(initialResult);
            this.statePublisher.Start();
            this.configurationPoller.Start();
        }

        private ConnectionSnapshot ConnectInitialConfiguration()
        {
            // With no connection configured, the load is skipped and the snapshot is completed as
            // NotConfigured, the only state in which OnIdlingPrompt goes on to ask the user.
            if (!this.connectionService.IsConfigured())
            {
                var result = new ConnectionSnapshot();
                result.Complete(ConnectionState.NotConfigured);
                return result;
            }

            try { return ConnectionSnapshot.From(this.configurationService.Load()); }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex, null, Localization.StringTable.Text35(), 52, Localization.StringTable.Text36());
                ConnectionSnapshot result = new ConnectionSnapshot();
                result.Complete(ConnectionState.SafeMode);
                result.Fail(Localization.StringTable.Text37());
                return result;
            }
        }

        public void Stop()
        {
            // The idle prompt is detached first so it cannot run during teardown; the timers stop
            // before the refreshable and the document guard are shut down.
            this.DetachPromptOnIdle();
            this.configurationPoller.Stop();
            this.statePublisher.Stop();
            this.refreshable.Reload();
            this.documentGuard.Shutdown();
        }

        public void SubscribeIdling(UIControlledApplication application)
        {
            // A second call is ignored while a prompt is attached; once the prompt has run and
            // detached itself, a new call subscribes again.
            if (this._idlingPromptHandler != null) return;

            this._promptApplication = application;
            this._idlingPromptHandler = new EventHandler<IdlingEventArgs>(this.OnIdlingPrompt);
            application.Idling += this._idlingPromptHandler;
        }

        public bool TryStartInitialConfiguration()
        {
            string exePath = InitialConfigurationLocator.FindExecutablePath();
            // Returns false without starting anything when the locator gives a blank path or one
            // with no directory part, such as a bare file name.
            if (string.IsNullOrWhiteSpace(exePath)) return false;

            string directory = System.IO.Path.GetDirectoryName(exePath);
            if (string.IsNullOrEmpty(directory)) return false;

            try
            {
                // The program starts through the shell with its own folder as working directory; a
                // start failure is reported and becomes false instead of being thrown.
                var psi = new System.Diagnostics.ProcessStartInfo(exePath)
                {
                    UseShellExecute = true,
                    WorkingDirectory = directory
                };
                System.Diagnostics.Process.Start(psi);
                return true;
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex, null, Localization.StringTable.Text38(), 101, Localization.StringTable.Text36());
                return false;
            }
        }

        public static string GetPluginVersion()
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            return asm.GetName().Version?.ToString() ?? Localization.StringTable.Text39();
        }

        private void OnIdlingPrompt(object sender, IdlingEventArgs e)
        {
            // Detaching before anything else makes the prompt run at most once per subscription,
            // whatever the state or the user's answer.
            this.DetachPromptOnIdle();

            if (this.configurationApplier.GetState() != ConnectionState.NotConfigured) return;

            if (!MessageDialog.ShowConfirm(
                    this.localization.Localize(Localization.StringTable.Text40()),
                    this.localization.Localize(Localization.StringTable.Text41()),
                    this.localization.Localize(Localization.StringTable.Text42()))) return;

            // If the user agrees but the program cannot be found or started, a message dialog is
            // shown instead.
            if (!this.TryStartInitialConfiguration())
                MessageDialog.ShowMessage(
                    this.localization.Localize(Localization.StringTable.Text40()),
                    this.localization.Localize(Localization.StringTable.Text43()));
        }

        private void DetachPromptOnIdle()
        {
            if (this._promptApplication == null || this._idlingPromptHandler == null) return;
            this._promptApplication.Idling -= this._idlingPromptHandler;
            this._idlingPromptHandler = null;
            this._promptApplication = null;
        }
    }
}
