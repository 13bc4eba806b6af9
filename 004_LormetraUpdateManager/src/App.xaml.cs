/*
 * Starts the update manager in the mode chosen on the command line and sends it either to a window
 * or to an immediate exit. Install-batch runs an elevated worker that checks its own folder, the
 * job file and the package folder before opening a BatchInstallWindow. Other modes first prune
 * day-old user files and take a single-instance guard, and a second instance exits. Auto scans and
 * evaluates installed plugins off the UI thread and shows the main window only when there are
 * candidates, while other launches open it and check once it has loaded.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Lormetra.UpdateManager.Core;
using Lormetra.UpdateManager.Infrastructure;
using Lormetra.UpdateManager.ViewModels;
using Lormetra.UpdateManager.Views;

namespace Lormetra.UpdateManager
{
    public partial class App : Application
    {
        /// <summary>
        /// Created only on the non-batch path, so it stays null in install-batch runs; OnExit
        /// disposes it when it is set.
        /// </summary>
        private SingleInstanceGuard? _instanceGuard;
        private CancellationTokenSource? _activationCts;

        /// <summary>
        /// Because the method is async void, this try/catch is the only handler for exceptions from
        /// the awaited auto-startup work, and anything it catches ends the app with exit code 1.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var options = CliArgumentsParser.Parse(e.Args);
            var language = UpdateManagerStrings.DetectDefaultLanguage(options.LanguageOverride);

            try
            {
                // Batch mode is handled before cleanup and the instance guard, so a batch worker
                // never competes for the guard and can run while a primary instance is open.
                if (options.Mode == UpdateManagerLaunchMode.InstallBatch)
                {
                    RunBatchWorkerWindow(options, language);
                    return;
                }

                // This runs before the guard is taken, so even a launch that then exits as a
                // second instance still prunes day-old files.
                CleanupStaleUserFiles();

                _instanceGuard = new SingleInstanceGuard();
                if (!_instanceGuard.TryAcquirePrimary())
                {
                    if (options.Mode == UpdateManagerLaunchMode.Manual)
                    {
                        _instanceGuard.SignalPrimaryActivation();
                    }

                    Shutdown(exitCode: 0);
                    return;
                }

                if (options.Mode == UpdateManagerLaunchMode.Auto)
                {
                    await RunAutoStartupAsync(options, language);
                    return;
                }

                ShowMainWindow(language, preloadedReport: null, preloadedInstalled: null);
            }
            catch (Exception exception)
            {
                // Auto runs fail silently with exit code 1; other modes show the message first,
                // titled in the detected language.
                if (options.Mode != UpdateManagerLaunchMode.Auto)
                {
                    MessageBox.Show(
                        exception.Message,
                        UpdateManagerStrings.For(language).WindowTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }

                Shutdown(exitCode: 1);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _activationCts?.Cancel();
            _activationCts?.Dispose();
            _instanceGuard?.Dispose();
            base.OnExit(e);
        }

        /// <summary>
        /// Decides whether an automatic launch shows anything, and each early exit returns 0.
        /// Example: if the app is launched twice with RevitPid 4242, the second run finds 4242
        /// already marked and exits before scanning.
        /// </summary>
        private async Task RunAutoStartupAsync(UpdateManagerLaunchOptions options, UiLanguage language)
        {
            if (BatchUpdateEvaluator.IsDisabledByEnvironment())
            {
                Shutdown(exitCode: 0);
                return;
            }

            var pidStore = RuntimeEnvironmentOverrides.CreatePidSessionStore();
            if (options.RevitPid is { } revitPid && pidStore.HasAlreadyChecked(revitPid))
            {
                Shutdown(exitCode: 0);
                return;
            }

            var scanner = RuntimeEnvironmentOverrides.CreateScanner();
            // The scan runs on a pool thread to keep the UI free, and the continuation returns to
            // the UI thread through WPF's synchronization context, which ShowMainWindow needs.
            var installed = await Task.Run(() => scanner.Scan());
            if (installed.Count == 0)
            {
                if (options.RevitPid is { } idlePid)
                {
                    // Marking the pid here keeps later launches for the same pid from rescanning
                    // when no plugins were found.
                    pidStore.MarkChecked(idlePid);
                }

                Shutdown(exitCode: 0);
                return;
            }

            var evaluator = RuntimeEnvironmentOverrides.CreateEvaluator(RuntimeEnvironmentOverrides.CreateStateStore());
            var resolver = RuntimeEnvironmentOverrides.CreateManifestUrlResolver();
            var report = await evaluator.EvaluateAsync(installed, resolver);

            // The pid is marked only after evaluation finishes; if EvaluateAsync throws, it stays
            // unmarked and a later launch for that pid tries again.
            if (options.RevitPid is { } checkedPid)
            {
                pidStore.MarkChecked(checkedPid);
            }

            if (report.Candidates.Count == 0)
            {
                Shutdown(exitCode: 0);
                return;
            }

            ShowMainWindow(language, report, installed);
        }

        /// <summary>
        /// Wires shutdown on close and second-instance activation, then either loads the preloaded
        /// report or starts a check after Loaded.
        /// </summary>
        private void ShowMainWindow(
            UiLanguage language,
            BatchUpdateReport? preloadedReport,
            IReadOnlyList<InstalledPluginInfo>? preloadedInstalled)
        {
            var viewModel = new MainViewModel(
                initialLanguage: language,
                requestShutdown: () => Shutdown(exitCode: 0));
            var window = new MainWindow(viewModel);
            MainWindow = window;

            window.Closed += (_, _) => Shutdown(exitCode: 0);

            _activationCts = new CancellationTokenSource();
            // The callback is queued on the Dispatcher because WPF window members may only be
            // touched from their owning thread.
            _instanceGuard?.StartActivationListener(
                () => Dispatcher.BeginInvoke(() =>
                {
                    if (window.WindowState == WindowState.Minimized)
                    {
                        window.WindowState = WindowState.Normal;
                    }

                    window.Activate();
                    // Turning Topmost on and straight off raises the window above the others
                    // without leaving it pinned on top.
                    window.Topmost = true;
                    window.Topmost = false;
                }),
                _activationCts.Token);

            // Both values come together from RunAutoStartupAsync; if either is missing, the view
            // model runs its own check after Loaded.
            if (preloadedReport != null && preloadedInstalled != null)
            {
                viewModel.LoadReport(preloadedReport, preloadedInstalled);
            }
            else
            {
                window.Loaded += async (_, _) => await viewModel.CheckForUpdatesAsync();
            }

            window.Show();
        }

        /// <summary>
        /// ElevatedBatchBootstrapper.Decide weighs the executable's folder, elevation and the
        /// configured install directories. Refusals open a batch window with a reason, and any
        /// decision not named below falls through to the verified run.
        /// </summary>
        private void RunBatchWorkerWindow(UpdateManagerLaunchOptions options, UiLanguage language)
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var lormetraDataDirectory = ElevatedWorkspace.DefaultLormetraDataDirectory();
            var runsRoot = Path.Combine(lormetraDataDirectory, "Updater", "runs");

            var decision = ElevatedBatchBootstrapper.Decide(
                baseDirectory,
                ElevatedBatchBootstrapper.IsProcessElevated(),
                RuntimeEnvironmentOverrides.GetTrustedInstallDirectories(),
                runsRoot);

            switch (decision)
            {
                case ElevatedLaunchDecision.NotElevated:
                    ShowBatchRefusal(language, "administrator rights are required");
                    return;
                case ElevatedLaunchDecision.UntrustedLocation:
                    ShowBatchRefusal(language, "the updater is not running from a protected folder");
                    return;
                case ElevatedLaunchDecision.RelaunchFromProtectedCopy:
                    RelaunchFromProtectedCopy(options, language, baseDirectory, lormetraDataDirectory);
                    return;
                default:
                    RunVerifiedBatch(options, language, baseDirectory, lormetraDataDirectory);
                    return;
            }
        }

        /// <summary>
        /// Checks the job path, prunes run folders older than a day, prepares a run directory from
        /// the base directory, restarts the same executable there with the job and language, and
        /// exits with 0.
        /// </summary>
        private void RelaunchFromProtectedCopy(
            UpdateManagerLaunchOptions options,
            UiLanguage language,
            string baseDirectory,
            string lormetraDataDirectory)
        {
            // The quote check matters because the path is wrapped in double quotes in the child's
            // argument string, and a quote inside it would end that argument early.
            if (!options.IsValid
                || !InstallJobValidator.IsAllowedJobFilePath(options.InstallJobPath)
                || options.InstallJobPath?.IndexOf('"') >= 0)
            {
                ShowBatchRefusal(language, "the job file location is not allowed");
                return;
            }

            if (!ElevatedWorkspace.TryPrepare(lormetraDataDirectory, null, out var workspace, out var refusal))
            {
                ShowBatchRefusal(language, refusal);
                return;
            }

            try
            {
                var runsRoot = workspace.RunsRoot;
                ElevatedBatchBootstrapper.CleanupStaleRuns(runsRoot, DateTime.UtcNow.AddDays(-1), keepDirectory: null);
                var runDirectory = ElevatedBatchBootstrapper.PrepareProtectedRunDirectory(baseDirectory, workspace.RunsRoot);
                // Falls back to a fixed file name when the module path is unavailable; the new
                // process starts from that name inside runDirectory.
                var appFileName = Path.GetFileName(
                    System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName ?? "Lormetra.UpdateManager.exe");
                var languageArg = language == UiLanguage.Ru ? "ru" : "en";

                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = Path.Combine(runDirectory, appFileName),
                    Arguments = $"--install-batch \"{options.InstallJobPath}\" --lang {languageArg}",
                    UseShellExecute = false,
                    WorkingDirectory = runDirectory,
                });

                Shutdown(exitCode: 0);
            }
            catch (Exception exception) when (
                exception is IOException or UnauthorizedAccessException or SecurityException or Win32Exception or InvalidOperationException)
            {
                // Only the listed I/O, access, security, process-start and state errors become a
                // refusal window; any other exception reaches OnStartup's handler, which shows a
                // message box and exits with 1.
                ShowBatchRefusal(language, exception.Message);
            }
        }

        /// <summary>
        /// The checks run in order and the first failure shows a refusal: base folder lock-down,
        /// workspace, job path, job file load, job validation, then the packages folder.
        /// </summary>
        private void RunVerifiedBatch(
            UpdateManagerLaunchOptions options,
            UiLanguage language,
            string baseDirectory,
            string lormetraDataDirectory)
        {
            if (!ProtectedDirectory.IsLockedDown(baseDirectory))
            {
                ShowBatchRefusal(language, "the run folder is not protected");
                return;
            }

            if (!ElevatedWorkspace.TryPrepare(lormetraDataDirectory, null, out var workspace, out var refusal))
            {
                ShowBatchRefusal(language, refusal);
                return;
            }

            if (!options.IsValid || !InstallJobValidator.IsAllowedJobFilePath(options.InstallJobPath))
            {
                ShowBatchRefusal(language, "the job file location is not allowed");
                return;
            }

            if (!InstallJobPlanner.TryLoadJobFile(options.InstallJobPath!, out var job))
            {
                ShowBatchRefusal(language, null);
                return;
            }

            var validation = InstallJobValidator.Validate(
                job,
                workspace.LogsDirectory,
                InstallJobPlanner.IsAgentModeInstalled(),
                RuntimeEnvironmentOverrides.GetExtraAllowedDownloadRoots());
            if (!validation.IsValid)
            {
                ShowBatchRefusal(language, validation.Reason);
                return;
            }

            BatchInstallExecutor executor;
            try
            {
                // The packages folder is created only when it is missing, while an existing one is
                // just checked, so one that is not locked down is refused rather than repaired.
                var workPackageRoot = Path.Combine(baseDirectory, "packages");
                if (!Directory.Exists(workPackageRoot))
                {
                    ProtectedDirectory.Create(workPackageRoot);
                }

                if (!ProtectedDirectory.IsLockedDown(workPackageRoot))
                {
                    ShowBatchRefusal(language, "the package folder is not protected");
                    return;
                }

                executor = new BatchInstallExecutor(workPackageRoot);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or SecurityException)
            {
                ShowBatchRefusal(language, exception.Message);
                return;
            }

            ShowBatchWindow(new BatchInstallViewModel(
                validation.Job!,
                language,
                requestClose: () => Shutdown(exitCode: 0),
                executor: executor));
        }

        /// <summary>
        /// A refusal reuses the batch window, passing no job and no executor and carrying the
        /// reason as failureDetail; closing it exits with 0.
        /// </summary>
        private void ShowBatchRefusal(UiLanguage language, string? detail)
        {
            ShowBatchWindow(new BatchInstallViewModel(
                job: null,
                language: language,
                requestClose: () => Shutdown(exitCode: 0),
                executor: null,
                failureDetail: detail));
        }

        private void ShowBatchWindow(BatchInstallViewModel viewModel)
        {
            var window = new BatchInstallWindow(viewModel);
            MainWindow = window;
            window.Closed += (_, _) => Shutdown(exitCode: 0);
            window.Show();
        }

        /// <summary>
        /// Example of the one-day cutoff: a job file last written 25 hours ago is deleted, while
        /// one written 23 hours ago is kept.
        /// </summary>
        private static void CleanupStaleUserFiles()
        {
            var cutoff = DateTime.UtcNow.AddDays(-1);

            TryDeleteOldFiles(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Lormetra", "Updater", "jobs"),
                "install-job-*.json",
                cutoff);

            TryDeleteOldDirectories(
                Path.Combine(Path.GetTempPath(), "LormetraUpdateRunner"),
                cutoff);
        }

        /// <summary>
        /// Deletion by last write time; a missing folder returns at once. The catch wraps the whole
        /// loop, so the first I/O, access or security error ends the pass and leaves the remaining
        /// files for a later run.
        /// </summary>
        private static void TryDeleteOldFiles(string directory, string pattern, DateTime cutoffUtc)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    return;
                }

                foreach (var file in Directory.EnumerateFiles(directory, pattern))
                {
                    if (File.GetLastWriteTimeUtc(file) < cutoffUtc)
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or SecurityException)
            {
            }
        }

        /// <summary>
        /// Each direct subfolder older than the cutoff is deleted with its contents, judged by the
        /// subfolder's own last write time, and errors end the pass silently.
        /// </summary>
        private static void TryDeleteOldDirectories(string root, DateTime cutoffUtc)
        {
            try
            {
                if (!Directory.Exists(root))
                {
                    return;
                }

                foreach (var directory in Directory.EnumerateDirectories(root))
                {
                    if (Directory.GetLastWriteTimeUtc(directory) < cutoffUtc)
                    {
                        Directory.Delete(directory, recursive: true);
                    }
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or SecurityException)
            {
            }
        }
    }
}
