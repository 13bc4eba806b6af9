/*
 * Holds the add-in's update and account helpers and two background timers. UpdateChecks looks for
 * an installer under Program Files and launches it hidden with setup or updater arguments. If that
 * fails, it runs an online check and shows the result through UpdateNoticeDialog or a plain task
 * dialog. AccountSearcher looks up domain user accounts from a cleaned partial name.
 * ClientStatePublisher writes a per-client state file into a shared clients folder every 45
 * seconds and at once after each state change raised by ConfigurationApplier. ConfigurationPoller
 * reloads the configuration from the network every 60 seconds and gives the result to the same
 * applier, and both timers skip a tick while their previous run is still in progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using AccessPolicy;
using Autodesk.Revit.UI;
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.Updater;

namespace App.Updates
{
    internal static class UpdateChecks
    {
        public static string GetInstallerPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                Localization.StringTable.Text7(), Localization.StringTable.Text8(), Localization.StringTable.Text9());
        }

        public static bool IsInstalled()
        {
            // Only I/O and access errors are mapped to false; any other exception reaches the
            // caller.
            try { return File.Exists(GetInstallerPath()); }
            catch (Exception ex) when (ex is IOException || ex is System.UnauthorizedAccessException) { return false; }
        }

        public static bool LaunchUpdater(int revitPid, bool useRussian)
        {
            // Both launchers pick one of two table texts by useRussian and pass it to Launch as
            // command-line arguments, with the process id added for the updater; each returns
            // false when the installer is missing or fails to start.
            string scheme = useRussian ? Localization.StringTable.Text11() : Localization.StringTable.Text10();
            return Launch(string.Format(Localization.StringTable.Text12(), revitPid, scheme));
        }

        public static bool LaunchSetup(bool useRussian)
        {
            string scheme = useRussian ? Localization.StringTable.Text11() : Localization.StringTable.Text10();
            return Launch(Localization.StringTable.Text13() + scheme);
        }

        public static async Task ScheduleLaunchUpdater(int revitPid, bool useRussian, CancellationToken ct)
        {
            try
            {
                // Cancelling the token during the 30-second wait ends the task quietly without
                // launching, and the launch result itself is ignored.
                await Task.Delay(TimeSpan.FromSeconds(30), ct).ConfigureAwait(false);
                LaunchUpdater(revitPid, useRussian);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // Any other failure is logged as a warning instead of faulting the returned task.
                ErrorReporter.GetLogger().Warning(ex, Localization.StringTable.LookupString911());
            }
        }

        public static async Task CheckForUpdatesAsync(bool useRussian, string revitVersion)
        {
            // When the installer is present and starts, no online check is made; only a missing or
            // failing installer leads on to the notifier.
            if (LaunchSetup(useRussian)) return;

            using (var notifier = new UpdateNotifier(
                Localization.StringTable.Text23(),
                message => ErrorReporter.GetLogger().Debug<string>(Localization.StringTable.LookupString898(), message),
                null,
                null))
            {
                Version ver = typeof(UpdateChecks).Assembly.GetName().Version;
                string version = ver == null
                    ? Localization.StringTable.LookupString905()
                    : string.Format(Localization.StringTable.LookupString904(), ver.Major, ver.Minor, ver.Build);

                // Awaited without ConfigureAwait(false), so the dialogs below run on the captured
                // synchronization context, if there is one.
                UpdateCheckResult result = await notifier.CheckForUpdateAsync(version, revitVersion);

                // Only an available update that comes with a notice opens the notice dialog;
                // UpdateAvailable without a notice falls through to the generic message below.
                if (result.Status == UpdateCheckStatus.UpdateAvailable && result.Notice != null)
                {
                    UpdateNoticeDialog.ShowNotice(notifier, result.Notice);
                    return;
                }

                // UpToDate gets a message that contains the version string; every other status
                // gets one fixed message in the chosen language.
                string message = result.Status == UpdateCheckStatus.UpToDate
                    ? (useRussian
                        ? Localization.StringTable.LookupString910() + version + Localization.StringTable.LookupString909()
                        : Localization.StringTable.LookupString908() + version + Localization.StringTable.LookupString909())
                    : (useRussian ? Localization.StringTable.LookupString907() : Localization.StringTable.LookupString906());

                TaskDialog.Show(Localization.StringTable.Text23(), message);
            }
        }

        private static bool Launch(string arguments)
        {
            string exe = GetInstallerPath();
            // A missing installer returns false without an exception or a log entry.
            if (!File.Exists(exe)) return false;

            try
            {
                // The installer is started directly rather than through the shell, with no window
                // and with the installer's folder as working directory.
                var psi = new ProcessStartInfo
                {
                    FileName = exe,
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = Path.GetDirectoryName(exe) ?? string.Empty
                };
                Process.Start(psi);
                return true;
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception ||
                                        ex is InvalidOperationException ||
                                        ex is IOException)
            {
                // Start failures of these three types are logged at debug level and become false;
                // other exceptions reach the caller.
                ErrorReporter.GetLogger().Debug<string>(Localization.StringTable.Text14(), ex.Message);
                return false;
            }
        }
    }

    internal static class UpdateNoticeDialog
    {
        public static void ShowNotice(UpdateNotifier notifier, Lormetra.Updater.UpdateNotice notice)
        {
            // The language choice comes from the localization service's ready state, not from the
            // useRussian flag the callers pass in.
            bool russian = global::Lormetra.ModelGuard.Host.GetService<ILocalizationService>().IsReady();
            // There are four headings, mandatory or optional in each of the two languages, each
            // with the notice version and the installed version placed between table texts.
            string mainInstruction = notice.IsMandatory
                ? (russian
                    ? Localization.StringTable.Text22() + notice.Version + Localization.StringTable.Text19() + notice.InstalledVersion + Localization.StringTable.Text17()
                    : Localization.StringTable.Text20() + notice.Version + Localization.StringTable.Text21() + notice.InstalledVersion + Localization.StringTable.Text17())
                : (russian
                    ? Localization.StringTable.Text18() + notice.Version + Localization.StringTable.Text19() + notice.InstalledVersion + Localization.StringTable.Text17()
                    : Localization.StringTable.Text15() + notice.Version + Localization.StringTable.Text16() + notice.InstalledVersion + Localization.StringTable.Text17());

            var dialog = new TaskDialog(Localization.StringTable.Text23())
            {
                MainInstruction = mainInstruction,
                MainContent = string.Join(Localization.StringTable.Text24(), notice.ChangelogLines),
                CommonButtons = TaskDialogCommonButtons.Close
            };

            // The download link appears only when a URL exists and the skip link only for optional
            // notices, so a mandatory update cannot be skipped from this dialog.
            if (notice.DownloadUrl != null)
                dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, russian ? Localization.StringTable.Text26() : Localization.StringTable.Text25());
            if (!notice.IsMandatory)
                dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, russian ? Localization.StringTable.Text28() : Localization.StringTable.Text27());

            TaskDialogResult choice = dialog.Show();

            // Closing the dialog does nothing; the URL is checked again so that CommandLink1 never
            // opens a null address.
            if (choice == TaskDialogResult.CommandLink1 && notice.DownloadUrl != null)
            {
                OpenUrl(notice.DownloadUrl);
            }
            else if (choice == TaskDialogResult.CommandLink2)
            {
                // Only the skip link passes the notice version to the notifier's SkipVersion.
                notifier.SkipVersion(notice.Version);
            }
        }

        private static void OpenUrl(string url)
        {
            // Shell execution lets the system open the URL with its registered handler; start
            // failures are logged as a warning.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException)
            {
                ErrorReporter.GetLogger().Warning(ex, Localization.StringTable.Text29());
            }
        }
    }

    public sealed class AccountSearcher
    {
        /// <summary>
        /// Characters that SearchText removes from a query before it is used in the directory
        /// filter.
        /// </summary>
        private static readonly char[] NotInAccountName = { '"', '/', '\\', '[', ']', ':', ';', '|', '=', ',', '+', '*', '?', '<', '>', '@', '(', ')' };

        public IReadOnlyList<string> SearchAccounts(string query, int maxResults = 20)
        {
            string search = SearchText(query);
            // A query that is empty after cleaning returns an empty list without contacting the
            // directory.
            if (search.Length == 0) return Array.Empty<string>();

            try
            {
                // Binds to a domain context; any failure in binding or searching is reported and
                // returns an empty list.
                using (var context = new PrincipalContext(ContextType.Domain))
                using (var filter = new System.DirectoryServices.AccountManagement.UserPrincipal(context)
                {
                    SamAccountName = search + Localization.StringTable.Text30()
                })
                using (var searcher = new PrincipalSearcher(filter))
                using (var found = searcher.FindAll())
                {
                    var result = new List<string>();
                    // Each match is disposed as it is consumed; principals that are not users, and
                    // users without a SAM account name, are skipped.
                    foreach (Principal match in found)
                    using (match)
                    {
                        var user = match as System.DirectoryServices.AccountManagement.UserPrincipal;
                        if (user == null) continue;
                        string accountName = match.SamAccountName;
                        if (string.IsNullOrEmpty(accountName)) continue;

                        result.Add(Label(user, accountName));
                        // The count is checked after adding, so a maxResults of 20 stops at the
                        // twentieth name, and a maxResults of zero still returns one name when any
                        // match exists.
                        if (result.Count >= maxResults) break;
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex, null, Localization.StringTable.Text31(), 45, Localization.StringTable.Text32());
                return Array.Empty<string>();
            }
        }

        private static string SearchText(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;

            string value = text.Trim();
            int separator = value.LastIndexOf('\\');
            if (separator >= 0) value = value.Substring(separator + 1);

            return new string(value.Where(ch => Array.IndexOf(NotInAccountName, ch) < 0).ToArray()).Trim();
        }

        private static string Label(System.DirectoryServices.AccountManagement.UserPrincipal user, string accountName)
        {
            try
            {
                // The SID is translated to an NTAccount whose Value is the domain-qualified name;
                // a failed translation is reported and the fallback below is used.
                if (user.Sid != null && user.Sid.Translate(typeof(NTAccount)) is NTAccount account)
                    return account.Value;
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex, null, Localization.StringTable.Text33(), 77, Localization.StringTable.Text32());
            }

            // The fallback joins the current process user's domain name, not the found account's
            // domain, with the SAM name.
            return Environment.UserDomainName + Localization.StringTable.Text34() + accountName;
        }
    }

    public sealed class ClientStatePublisher
    {
        /// <summary>
        /// Publishing period; Start also publishes once at once.
        /// </summary>
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(45);
        private readonly ConfigurationService configurationService;
        private readonly IClientIdentityService session;
        private readonly IAuthorizationService userResolver;
        private readonly IFileStorageService directoryService;
        private readonly ConfigurationApplier configurationApplier;
        private Timer timer;
        /// <summary>
        /// publishing is 1 while PublishOnce runs, so the Interlocked exchange turns an overlapping
        /// timer callback into a no-op.
        /// </summary>
        private int publishing;

        public ClientStatePublisher(
            ConfigurationService configurationService,
            IClientIdentityService session,
            IAuthorizationService userResolver,
            IFileStorageService directoryService,
            ConfigurationApplier configurationApplier)
        {
            this.configurationService = configurationService;
            this.session = session;
            this.userResolver = userResolver;
            this.directoryService = directoryService;
            this.configurationApplier = configurationApplier;
        }

        public void Start()
        {
            // Start takes effect only once until Stop clears the timer, so it neither creates a
            // second timer nor subscribes twice.
            if (this.timer != null) return;
            this.timer = new Timer(new TimerCallback(this.OnTimerTick), null, TimeSpan.Zero, ClientStatePublisher.Interval);
            this.configurationApplier.AddStateChanged(new EventHandler(this.OnModeChanged));
        }

        public void Stop()
        {
            // A new delegate for the same instance and method compares equal, so this removes the
            // handler that Start added.
            this.configurationApplier.RemoveStateChanged(new EventHandler(this.OnModeChanged));
            if (this.timer != null) this.timer.Dispose();
            this.timer = null;
        }

        private void OnModeChanged(object sender, EventArgs e)
        {
            // A state change makes the timer fire at once and then every 45 seconds again, so the
            // shared folder shows the change without waiting out the interval; after Stop this
            // does nothing.
            if (this.timer != null) this.timer.Change(TimeSpan.Zero, ClientStatePublisher.Interval);
        }

        private void OnTimerTick(object state)
        {
            this.PublishOnce();
        }

        private void PublishOnce()
        {
            if (Interlocked.Exchange(ref this.publishing, 1) == 1) return;
            try
            {
                string clientsDirectory = this.configurationService.GetClientsFolderPath();
                // With no clients folder configured, nothing is written; the return still passes
                // through finally, which clears the flag.
                if (string.IsNullOrWhiteSpace(clientsDirectory)) return;

                this.directoryService.EnsureDirectory(clientsDirectory);

                Guid clientId = this.session.GetOrCreateClientId();
                ConfigurationDocument cachedConfiguration = this.configurationService.Current;
                // The state is read from the configuration service, not from the applier.
                // IsUsingLocalCache is true only for CachedConfiguration, and a missing current
                // configuration gives an empty ConfigurationId.
                ConnectionState runtimeMode = this.configurationService.State;

                var document = new ClientStateDocument
                {
                    ClientId = clientId.ToString(),
                    UserName = this.userResolver.CurrentUserName,
                    MachineName = Environment.MachineName,
                    RevitVersion = global::Lormetra.ModelGuard.Host.RevitVersion,
                    PluginVersion = AddInApplication.GetPluginVersion(),
                    ConfigurationId = cachedConfiguration?.ConfigurationId ?? string.Empty,
                    ConnectionState = runtimeMode.ToString(),
                    LastActivityUtc = DateTime.UtcNow,
                    IsUsingLocalCache = runtimeMode == ConnectionState.CachedConfiguration
                };

                // The file name is built from a table format and the client id, so each client
                // overwrites only its own file on every publish.
                string statePath = Path.Combine(clientsDirectory, string.Format(Localization.StringTable.Text44(), clientId));
                string json = ConfigurationJsonSerializer.Serialize(document);
                this.directoryService.WriteAllTextAtomic(statePath, json);
            }
            catch (Exception ex)
            {
                // Any failure is reported, and the next tick tries again.
                ErrorReporter.Report(ex, null, Localization.StringTable.Text45(), 77, Localization.StringTable.Text46());
            }
            finally { Interlocked.Exchange(ref this.publishing, 0); }
        }
    }

    public sealed class ConfigurationPoller
    {
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(60);
        private readonly ConfigurationService configurationService;
        private readonly ConfigurationApplier configurationApplier;
        private Timer timer;
        private int polling;

        public ConfigurationPoller(ConfigurationService configurationService, ConfigurationApplier configurationApplier)
        {
            this.configurationService = configurationService;
            this.configurationApplier = configurationApplier;
        }

        public void Start()
        {
            // The first reload comes one interval after Start, because AddInApplication.Start has
            // already applied the initial load.
            if (this.timer == null)
                this.timer = new Timer(new TimerCallback(this.OnTimerTick), null, ConfigurationPoller.Interval, ConfigurationPoller.Interval);
        }

        public void Stop()
        {
            if (this.timer != null) this.timer.Dispose();
            this.timer = null;
        }

        private void Refresh()
        {
            // Уже идёт рефреш — повторно не запускаем.
            if (Interlocked.Exchange(ref this.polling, 1) == 1) return;
            try
            {
                // Each successful network reload is wrapped and applied; on failure the error is
                // reported and Apply is not called.
                this.configurationApplier.Apply(ConnectionSnapshot.From(this.configurationService.ReloadFromNetwork()));
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex, null, Localization.StringTable.Text47(), 41, Localization.StringTable.Text48());
            }
            finally { Interlocked.Exchange(ref this.polling, 0); }
        }

        private void OnTimerTick(object state)
        {
            this.Refresh();
        }
    }
}
