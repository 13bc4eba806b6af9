/*
 * Runs the main update window as a state machine over MainScreenState. A check scans installed
 * plugins on a worker thread, evaluates them against manifests and loads the result into
 * Candidates, where the user selects, skips or opens rows for manual download. Starting an update
 * downloads and signature-checks each selected package in turn and stores the prepared packages.
 * It then re-inspects running processes once a second until nothing blocks. After that it writes a
 * job file, relaunches its own executable elevated with that job, and asks the host to shut down.
 * The state setter and the selection callback re-raise every dependent property and command
 * availability, so bindings follow each transition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Security;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lormetra.Updater;
using Lormetra.UpdateManager.Core;
using Lormetra.UpdateManager.Infrastructure;

namespace Lormetra.UpdateManager.ViewModels
{
    /// <summary>
    /// Owns the one-second poll timer and the current cancellation source; Dispose stops the first
    /// and cancels the second.
    /// </summary>
    public sealed class MainViewModel : ObservableObject, IDisposable
    {
        private readonly UpdateStateStore _stateStore;
        private readonly BatchUpdateEvaluator _evaluator;
        private readonly PluginInstallationScanner _scanner;
        private readonly PackageDownloader _downloader;
        private readonly RevitProcessWatcher _processWatcher;
        /// <summary>
        /// Maps a product to its manifest URL or null; it is handed unchanged to the evaluator on
        /// every check.
        /// </summary>
        private readonly Func<LormetraProduct, Uri?> _manifestUrlResolver;
        /// <summary>
        /// Ticks only while waiting, and each tick inspects processes without the override flag, so
        /// polling alone never passes an IsClaudeRunning block.
        /// </summary>
        private readonly DispatcherTimer _revitPollTimer;
        /// <summary>
        /// Supplied by the host; invoked after the elevated worker starts and by CloseCommand.
        /// </summary>
        private readonly Action _requestShutdown;

        private UiLanguage _language;
        private UpdateManagerStrings _strings;
        private MainScreenState _state;
        private string _bannerMessage = string.Empty;
        private bool _isBannerError;
        /// <summary>
        /// Plain fields from the last report that back the up-to-date and partial-failure notes, so
        /// LoadReport raises those notes by hand.
        /// </summary>
        private int _upToDateCount;
        private int _failedCheckCount;
        private bool _isRevitRunning;
        private bool _isClaudeRunning;
        /// <summary>
        /// Covers the current download batch; each batch disposes the old source and creates a new
        /// one, and CancelDownload and Dispose cancel it.
        /// </summary>
        private CancellationTokenSource? _activeCts;
        /// <summary>
        /// Holds packages from the last batch in which every selected package verified; a failed
        /// batch leaves the previous list untouched.
        /// </summary>
        private List<PreparedInstallPackage> _preparedPackages = new();

        public ObservableCollection<UpdateCandidateViewModel> Candidates { get; } = new();
        public ObservableCollection<string> InstalledSummaryLines { get; } = new();
        public ObservableCollection<RunningProcessInfo> RevitProcesses { get; } = new();

        /// <summary>
        /// A null dependency falls back to a default, and the default evaluator is built from the
        /// already resolved state store, so both use the same store. The constructor starts no
        /// check, so the caller runs CheckForUpdatesAsync or LoadReport to fill the screen.
        /// </summary>
        public MainViewModel(
            UiLanguage initialLanguage,
            Action requestShutdown,
            UpdateStateStore? stateStore = null,
            BatchUpdateEvaluator? evaluator = null,
            PluginInstallationScanner? scanner = null,
            PackageDownloader? downloader = null,
            RevitProcessWatcher? processWatcher = null,
            Func<LormetraProduct, Uri?>? manifestUrlResolver = null)
        {
            _language = initialLanguage;
            _strings = UpdateManagerStrings.For(initialLanguage);
            _requestShutdown = requestShutdown;
            _stateStore = stateStore ?? RuntimeEnvironmentOverrides.CreateStateStore();
            _evaluator = evaluator ?? RuntimeEnvironmentOverrides.CreateEvaluator(_stateStore);
            _scanner = scanner ?? RuntimeEnvironmentOverrides.CreateScanner();
            _downloader = downloader ?? RuntimeEnvironmentOverrides.CreateDownloader();
            _processWatcher = processWatcher ?? new RevitProcessWatcher();
            _manifestUrlResolver = manifestUrlResolver ?? RuntimeEnvironmentOverrides.CreateManifestUrlResolver();

            ToggleLanguageCommand = new RelayCommand(ToggleLanguage);
            // Allowed only from UpToDate or UpdatesAvailable, so a new check cannot begin during a
            // check, download or wait.
            CheckAgainCommand = new RelayCommand(
                () => _ = CheckForUpdatesAsync(),
                () => State == MainScreenState.UpToDate || State == MainScreenState.UpdatesAvailable);
            // The parameter is the row's view model; any other value is ignored.
            SkipVersionCommand = new RelayCommand(param =>
            {
                if (param is UpdateCandidateViewModel candidate)
                    SkipCandidate(candidate);
            });
            OpenManualDownloadCommand = new RelayCommand(param =>
            {
                if (param is UpdateCandidateViewModel candidate)
                    OpenManualDownload(candidate);
            });
            // Availability comes from CanStartSelectedUpdates and is re-queried whenever State or
            // a row selection changes.
            UpdateSelectedCommand = new RelayCommand(
                () => _ = DownloadAndStartInstallAsync(),
                CanStartSelectedUpdates);
            CancelDownloadCommand = new RelayCommand(CancelDownload);
            CheckProcessesNowCommand = new RelayCommand(
                () => InspectProcessesAndProceed(allowContinuePastClaude: false));
            // Disabled while IsRevitRunning is true, because a running process of that kind forces
            // the wait whatever the override flag says.
            ContinuePastClaudeCommand = new RelayCommand(
                () => InspectProcessesAndProceed(allowContinuePastClaude: true),
                () => !IsRevitRunning);
            CancelWaitCommand = new RelayCommand(CancelWaitingForRevit);
            CloseCommand = new RelayCommand(_requestShutdown);

            // Created stopped; only InspectProcessesAndProceed starts it, when it decides to wait.
            _revitPollTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _revitPollTimer.Tick += (_, _) =>
                InspectProcessesAndProceed(allowContinuePastClaude: false);
        }

        // ── Commands ─────────────────────────────────────────────────
        public RelayCommand ToggleLanguageCommand { get; }
        public RelayCommand CheckAgainCommand { get; }
        public RelayCommand SkipVersionCommand { get; }
        public RelayCommand OpenManualDownloadCommand { get; }
        public RelayCommand UpdateSelectedCommand { get; }
        public RelayCommand CancelDownloadCommand { get; }
        public RelayCommand CheckProcessesNowCommand { get; }
        public RelayCommand ContinuePastClaudeCommand { get; }
        public RelayCommand CancelWaitCommand { get; }
        public RelayCommand CloseCommand { get; }

        // ── Observable state ──────────────────────────────────────────
        public MainScreenState State
        {
            get => _state;
            private set
            {
                // Dependents are refreshed only on a real change; assigning the current state
                // again raises nothing.
                if (SetProperty(ref _state, value))
                {
                    OnPropertyChanged(nameof(IsChecking));
                    OnPropertyChanged(nameof(IsUpToDate));
                    OnPropertyChanged(nameof(HasUpdatesAvailable));
                    OnPropertyChanged(nameof(IsDownloading));
                    OnPropertyChanged(nameof(IsWaitingForRevit));
                    OnPropertyChanged(nameof(HeaderSubtitle));
                    CheckAgainCommand.RaiseCanExecuteChanged();
                    UpdateSelectedCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Each flag is true for exactly one state and drives which panel is visible.
        /// </summary>
        public bool IsChecking => State == MainScreenState.Checking;
        public bool IsUpToDate => State == MainScreenState.UpToDate;
        public bool HasUpdatesAvailable => State == MainScreenState.UpdatesAvailable;
        public bool IsDownloading => State == MainScreenState.Downloading;
        public bool IsWaitingForRevit => State == MainScreenState.WaitingForRevit;

        public UiLanguage Language
        {
            get => _language;
            private set
            {
                // The string table is swapped before anything is re-raised, so every localized
                // property and row reads the new language.
                if (SetProperty(ref _language, value))
                {
                    _strings = UpdateManagerStrings.For(value);
                    OnPropertyChanged(nameof(IsRussian));
                    RaiseAllLocalizedProperties();
                }
            }
        }

        public bool IsRussian => Language == UiLanguage.Ru;

        public UpdateManagerStrings Strings => _strings;
        public string LanguageToggleText => Language == UiLanguage.Ru ? "RU" : "EN";

        public string HeaderSubtitle
        {
            get
            {
                // The count covers every candidate, including rows that cannot auto-install; any
                // state not listed falls back to the window title.
                return State switch
                {
                    MainScreenState.Checking => _strings.HeaderSubtitleChecking,
                    MainScreenState.UpToDate => _strings.UpToDateTitle,
                    MainScreenState.UpdatesAvailable => _strings.FormatUpdatesCount(Candidates.Count),
                    MainScreenState.Downloading => _strings.DownloadingTitle,
                    MainScreenState.WaitingForRevit => _strings.WaitingRevitTitle,
                    _ => _strings.WindowTitle,
                };
            }
        }

        public string BannerMessage
        {
            get => _bannerMessage;
            private set
            {
                // HasBannerMessage is derived, so it is raised only when the text changes;
                // whitespace-only text counts as no banner.
                if (SetProperty(ref _bannerMessage, value))
                    OnPropertyChanged(nameof(HasBannerMessage));
            }
        }

        public bool HasBannerMessage => !string.IsNullOrWhiteSpace(BannerMessage);

        public bool IsBannerError
        {
            get => _isBannerError;
            private set => SetProperty(ref _isBannerError, value);
        }

        public bool HasUpToDateNote => _upToDateCount > 0;
        /// <summary>
        /// Empty at zero, so the note never formats a zero count.
        /// </summary>
        public string UpToDateNote => _upToDateCount > 0
            ? _strings.FormatUpToDateCountNote(_upToDateCount)
            : string.Empty;

        public bool HasPartialFailuresNote => _failedCheckCount > 0;
        public string PartialFailuresNote => _failedCheckCount > 0
            ? _strings.FormatPartialFailuresWarning(_failedCheckCount)
            : string.Empty;

        /// <summary>
        /// Counts rows that are both auto-installable and selected; a selected manual-only row is
        /// left out. It is computed on each read, so callers raise it after selection or list
        /// changes.
        /// </summary>
        public int SelectedUpdateCount => Candidates.Count(c => c.CanAutoInstall && c.IsSelected);
        public string UpdateButtonText => _strings.FormatSelectedAction(SelectedUpdateCount);

        public bool IsRevitRunning
        {
            get => _isRevitRunning;
            private set
            {
                // ContinuePastClaudeCommand depends on this flag, so its availability is
                // re-queried on change.
                if (SetProperty(ref _isRevitRunning, value))
                    ContinuePastClaudeCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsClaudeRunning
        {
            get => _isClaudeRunning;
            private set => SetProperty(ref _isClaudeRunning, value);
        }

        public string WaitingRevitCountText =>
            _strings.FormatOpenRevitCount(RevitProcesses.Count);

        // ── State transitions ─────────────────────────────────────────
        public void LoadReport(BatchUpdateReport report, IReadOnlyList<InstalledPluginInfo> installed)
        {
            Candidates.Clear();
            InstalledSummaryLines.Clear();
            BannerMessage = string.Empty;
            IsBannerError = false;

            foreach (var candidate in report.Candidates)
                Candidates.Add(new UpdateCandidateViewModel(candidate, _strings, OnCandidateSelectionChanged));

            foreach (var p in installed)
            {
                // Store-managed plugins show only their name; the others show the minimum
                // installed version and their years joined with comma and space.
                var line = p.IsManagedByAppStore
                    ? p.Product.DisplayName + " (Autodesk App Store)"
                    : p.Product.DisplayName + "  " + p.MinimumInstalledVersion + "  (Revit " + string.Join(", ", p.InstalledRevitYears) + ")";
                InstalledSummaryLines.Add(line);
            }

            // Only UpToDate and Failed entries are counted; other statuses feed neither note.
            _upToDateCount = report.Entries.Count(e => e.Status == PluginEvaluationStatus.UpToDate);
            _failedCheckCount = report.Entries.Count(e => e.Status == PluginEvaluationStatus.Failed);
            OnPropertyChanged(nameof(HasUpToDateNote));
            OnPropertyChanged(nameof(UpToDateNote));
            OnPropertyChanged(nameof(HasPartialFailuresNote));
            OnPropertyChanged(nameof(PartialFailuresNote));
            OnPropertyChanged(nameof(SelectedUpdateCount));
            OnPropertyChanged(nameof(UpdateButtonText));

            // With no candidates the screen is UpToDate even if some checks failed; the
            // partial-failure note still shows.
            State = Candidates.Count > 0
                ? MainScreenState.UpdatesAvailable
                : MainScreenState.UpToDate;
            // Raised explicitly because State may stay UpdatesAvailable with a different row
            // count, and then the setter would refresh neither the subtitle nor the command.
            OnPropertyChanged(nameof(HeaderSubtitle));
            UpdateSelectedCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The scan runs on the thread pool; the awaits resume on the caller's context, so
        /// LoadReport fills the bound collections there. The evaluation is given no cancellation
        /// token.
        /// </summary>
        public async Task CheckForUpdatesAsync()
        {
            State = MainScreenState.Checking;
            BannerMessage = string.Empty;
            IsBannerError = false;

            var installed = await Task.Run(() => _scanner.Scan());
            var report = await _evaluator.EvaluateAsync(installed, _manifestUrlResolver, CancellationToken.None);
            LoadReport(report, installed);
        }

        /// <summary>Stops the Revit poll timer and cancels any in-flight download.</summary>
        public void Dispose()
        {
            _revitPollTimer.Stop();
            _activeCts?.Cancel();
            _activeCts?.Dispose();
        }

        private void ToggleLanguage()
        {
            Language = Language == UiLanguage.Ru ? UiLanguage.En : UiLanguage.Ru;
        }

        /// <summary>
        /// Re-raises each property whose text comes from _strings and hands the new table to every
        /// row.
        /// </summary>
        private void RaiseAllLocalizedProperties()
        {
            OnPropertyChanged(nameof(Strings));
            OnPropertyChanged(nameof(LanguageToggleText));
            OnPropertyChanged(nameof(HeaderSubtitle));
            OnPropertyChanged(nameof(UpToDateNote));
            OnPropertyChanged(nameof(PartialFailuresNote));
            OnPropertyChanged(nameof(UpdateButtonText));
            OnPropertyChanged(nameof(WaitingRevitCountText));
            foreach (var candidate in Candidates)
                candidate.ApplyLocalization(_strings);
        }

        /// <summary>
        /// Given to each row and called when its selection changes, so the count, button text and
        /// update command stay in step.
        /// </summary>
        private void OnCandidateSelectionChanged()
        {
            OnPropertyChanged(nameof(SelectedUpdateCount));
            OnPropertyChanged(nameof(UpdateButtonText));
            UpdateSelectedCommand.RaiseCanExecuteChanged();
        }

        private bool CanStartSelectedUpdates()
        {
            return State == MainScreenState.UpdatesAvailable && SelectedUpdateCount > 0;
        }

        /// <summary>
        /// Only skippable rows are handled. The version is recorded as skipped through the
        /// evaluator before the row is removed, and removing the last row moves the screen to
        /// UpToDate.
        /// </summary>
        private void SkipCandidate(UpdateCandidateViewModel vm)
        {
            if (!vm.CanSkip) return;
            _evaluator.SkipVersion(vm.PluginName, vm.Candidate.Notice.Version);
            Candidates.Remove(vm);
            OnPropertyChanged(nameof(SelectedUpdateCount));
            OnPropertyChanged(nameof(UpdateButtonText));
            OnPropertyChanged(nameof(HeaderSubtitle));
            UpdateSelectedCommand.RaiseCanExecuteChanged();
            if (Candidates.Count == 0)
                State = MainScreenState.UpToDate;
        }

        private void OpenManualDownload(UpdateCandidateViewModel vm)
        {
            // The link opens only if LinkPolicy accepts it, using the normalized form; a rejected
            // link does nothing and shows no banner.
            if (!LinkPolicy.TryNormalize(vm.Candidate.Notice.DownloadUrl, out var normalized))
                return;
            try
            {
                // Shell execute hands the link to the system's default handler; a launch failure
                // becomes an error banner instead of propagating.
                Process.Start(new ProcessStartInfo { FileName = normalized, UseShellExecute = true });
            }
            catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
            {
                BannerMessage = ex.Message;
                IsBannerError = true;
            }
        }

        /// <summary>
        /// Prepares the selected packages one at a time in list order. The first failure shows its
        /// message, returns to UpdatesAvailable and drops the packages already verified in this
        /// batch. Only a fully successful batch replaces _preparedPackages and goes on to the
        /// process check.
        /// </summary>
        private async Task DownloadAndStartInstallAsync()
        {
            var selected = Candidates.Where(c => c.CanAutoInstall && c.IsSelected).ToList();
            if (selected.Count == 0) return;

            BannerMessage = string.Empty;
            IsBannerError = false;
            // Clears progress on every row, not only the selected ones, so leftovers from an
            // earlier batch disappear.
            foreach (var candidate in Candidates) candidate.ResetProgress();

            _activeCts?.Dispose();
            _activeCts = new CancellationTokenSource();
            var ct = _activeCts.Token;
            State = MainScreenState.Downloading;

            var prepared = new List<PreparedInstallPackage>(selected.Count);
            foreach (var vm in selected)
            {
                // Each row gets its own reporter; Progress<T> posts callbacks to the context it
                // was created on, here the UI thread.
                var progress = new Progress<PackageDownloadProgress>(p => vm.SetDownloading(p.BytesReceived, p.TotalBytes));
                // The preparer gets the download and the check as delegates. The check first marks
                // the row as verifying, then checks the file's Authenticode signature against the
                // fixed string argument.
                var outcome = await VerifiedPackagePreparer.VerifyDownloadedPackageAsync(
                    vm.Candidate,
                    (cand, prog, token) => _downloader.DownloadAsync(cand, prog, token),
                    path =>
                    {
                        vm.SetVerifying();
                        return AuthenticodeVerifier.Verify(path, "9CBFCB0A32DFD5D2FA7DABFC20AF04C5A2824533");
                    },
                    progress,
                    ct);

                // A ready outcome with a blank file path is treated as a failure too.
                if (!outcome.IsReady || string.IsNullOrWhiteSpace(outcome.FilePath))
                {
                    var message = FormatPrepareError(outcome);
                    vm.SetError(message);
                    BannerMessage = message;
                    IsBannerError = true;
                    State = MainScreenState.UpdatesAvailable;
                    return;
                }

                vm.SetVerified();
                // The record keeps the notice's expected hash and the target years with the file
                // path; these records are later passed to InstallJobPlanner.CreateJob.
                prepared.Add(new PreparedInstallPackage(
                    vm.PluginName,
                    vm.Candidate.Notice.Version,
                    outcome.FilePath,
                    vm.Candidate.Notice.Sha256,
                    vm.Candidate.TargetRevitYears));
            }

            _preparedPackages = prepared;
            // Runs at once, so if nothing blocks, the elevated worker starts without showing the
            // waiting screen.
            InspectProcessesAndProceed(allowContinuePastClaude: false);
        }

        /// <summary>
        /// Cancels the batch token, clears every row's progress and returns to the list.
        /// </summary>
        private void CancelDownload()
        {
            _activeCts?.Cancel();
            foreach (var candidate in Candidates) candidate.ResetProgress();
            State = MainScreenState.UpdatesAvailable;
        }

        /// <summary>
        /// Shared by the end of a download batch, the manual check, the override command and each
        /// timer tick. Each call refreshes the process list and flags, then either waits with the
        /// timer running or stops the timer and launches the worker.
        /// </summary>
        private void InspectProcessesAndProceed(bool allowContinuePastClaude)
        {
            var snapshot = _processWatcher.Inspect(checkClaude: true);
            RevitProcesses.Clear();
            foreach (var p in snapshot.RevitProcesses)
                RevitProcesses.Add(p);
            IsRevitRunning = snapshot.IsRevitRunning;
            IsClaudeRunning = snapshot.IsClaudeRunning;
            OnPropertyChanged(nameof(WaitingRevitCountText));

            // IsRevitRunning always blocks, while IsClaudeRunning blocks only without the
            // override; for example, with the first false, the second true and the override given,
            // the call goes on to launch.
            var blockedByClaude = snapshot.IsClaudeRunning && !allowContinuePastClaude;
            if (snapshot.IsRevitRunning || blockedByClaude)
            {
                State = MainScreenState.WaitingForRevit;
                // Checked so repeated ticks do not restart a timer that is already running.
                if (!_revitPollTimer.IsEnabled)
                    _revitPollTimer.Start();
                return;
            }

            // Stopped before launching so a later tick cannot start a second launch.
            _revitPollTimer.Stop();
            LaunchElevatedWorker();
        }

        /// <summary>
        /// Stops polling and returns to the list; _preparedPackages is left as it was.
        /// </summary>
        private void CancelWaitingForRevit()
        {
            _revitPollTimer.Stop();
            State = MainScreenState.UpdatesAvailable;
        }

        /// <summary>
        /// Passes the prepared packages to a second, elevated instance of this executable through a
        /// job file, then shuts this instance down. Logs and jobs live under the local application
        /// data folder, and each job file gets a unique GUID-based name.
        /// </summary>
        private void LaunchElevatedWorker()
        {
            if (_preparedPackages.Count == 0)
            {
                State = MainScreenState.UpdatesAvailable;
                return;
            }

            var logDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Lormetra", "Updater", "logs");
            var jobPath = Path.Combine(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lormetra", "Updater", "jobs"),
                $"install-job-{Guid.NewGuid():N}.json");

            try
            {
                // Agent mode is determined here so the job file carries the result to the elevated
                // worker process.
                var agentModeInstalled = InstallJobPlanner.IsAgentModeInstalled();
                var job = InstallJobPlanner.CreateJob(_preparedPackages, logDir, agentModeInstalled);
                InstallJobPlanner.WriteJobFile(job, jobPath);

                var baseDir = AppDomain.CurrentDomain.BaseDirectory;
                var exePath = Path.Combine(baseDir, "Lormetra.UpdateManager.exe");
                // The job path is quoted so spaces in it survive argument parsing, and the
                // language code lets the worker keep the current UI language.
                var langCode = Language == UiLanguage.Ru ? "ru" : "en";
                var startInfo = new ProcessStartInfo
                {
                    FileName = exePath,
                    Arguments = "--install-batch \"" + jobPath + "\" --lang " + langCode,
                    UseShellExecute = true,
                    Verb = "runas",
                    WorkingDirectory = baseDir,
                };

                Process.Start(startInfo);
                // Shutdown is requested only after Process.Start returns, so a refused or failed
                // launch keeps this window open.
                _requestShutdown();
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
            {
                // For native error 1223 the unused job file is removed and the UAC-cancelled text
                // is shown as a non-error banner.
                CleanupFailedLaunch(jobPath);
                BannerMessage = _strings.UacCancelledMessage;
                IsBannerError = false;
                State = MainScreenState.UpdatesAvailable;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or SecurityException or Win32Exception or InvalidOperationException)
            {
                // This clause also catches Win32Exception with other codes, because the 1223
                // clause above is tried first.
                CleanupFailedLaunch(jobPath);
                BannerMessage = ex.Message;
                IsBannerError = true;
                State = MainScreenState.UpdatesAvailable;
            }
        }

        private string FormatPrepareError(VerifiedPackageOutcome outcome)
        {
            // A signature status other than Valid takes priority over the download status; for
            // example, a file that downloaded but failed the check shows the verification text
            // with that signature status in parentheses.
            if (outcome.AuthenticodeStatus is { } auth && auth != AuthenticodeStatus.Valid)
                return _strings.StatusVerificationFailed + " (" + auth + ")";
            return _strings.StatusFailed + " (" + outcome.DownloadStatus + ")";
        }

        /// <summary>
        /// Removes the unused job file if it exists; the listed IO and permission errors are
        /// swallowed so the launch error stays the message shown.
        /// </summary>
        private static void CleanupFailedLaunch(string jobPath)
        {
            try { if (File.Exists(jobPath)) File.Delete(jobPath); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or SecurityException) { }
        }

    }
}
