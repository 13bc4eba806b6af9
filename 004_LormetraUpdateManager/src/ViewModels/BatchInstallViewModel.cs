/*
 * Shows the progress and results of a batch plugin install, with one row per job item. The window
 * model creates the rows up front, runs the executor, and sends each progress report to the row at
 * the reported index. Once the run ends it shows a summary banner. Each row turns its state and
 * msiexec outcome into localized status text and allows its log button only after verification.
 * Both levels share the current strings set, and a language switch pushes it down to every row.
 * Close is disabled until the run finishes, unless the job had nothing to run.
 */
using System;
using System.Collections.ObjectModel;
using Lormetra.UpdateManager.Core;
using Lormetra.UpdateManager.Infrastructure;

namespace Lormetra.UpdateManager.ViewModels
{
    /// <summary>
    /// Per-row view model for the batch-install results list: which plugin/version is being
    /// updated, and the progress/result text as msiexec work proceeds.
    /// </summary>
    public sealed class BatchInstallItemViewModel : ObservableObject
    {
        /// <summary>
        /// Not readonly because ApplyLocalization replaces it when the window's language changes.
        /// </summary>
        private UpdateManagerStrings _strings;
        private BatchInstallItemState _state;
        /// <summary>
        /// Last outcome passed to UpdateProgress; it may be null and is only consulted while State
        /// is Failed.
        /// </summary>
        private MsiExitOutcome _outcome;

        public BatchInstallItemViewModel(InstallJobItem item, UpdateManagerStrings strings)
        {
            Item = item;
            _strings = strings;
            // The command re-queries CanOpenLog only when the State setter raises
            // RaiseCanExecuteChanged.
            OpenLogCommand = new RelayCommand(OpenLog, () => CanOpenLog);
        }

        public InstallJobItem Item { get; }

        public RelayCommand OpenLogCommand { get; }

        /// <summary>Display name (or plugin name) followed by the version being installed.</summary>
        public string Title
        {
            get
            {
                // Uses the catalog display name when the plugin is known, otherwise the raw plugin
                // name, with two spaces before the version in both cases.
                if (LormetraProductCatalog.TryFindByPluginName(Item.PluginName, out var product))
                {
                    return product.DisplayName + "  " + Item.TargetVersion;
                }

                return Item.PluginName + "  " + Item.TargetVersion;
            }
        }

        public BatchInstallItemState State
        {
            get => _state;
            private set
            {
                // Notifications fire only on a real change, so the derived properties and the
                // command refresh together with State.
                if (SetProperty(ref _state, value))
                {
                    OnPropertyChanged(nameof(StatusText));
                    OnPropertyChanged(nameof(IsSuccess));
                    OnPropertyChanged(nameof(IsError));
                    OnPropertyChanged(nameof(CanOpenLog));
                    OpenLogCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public bool IsSuccess => State == BatchInstallItemState.Succeeded
            || State == BatchInstallItemState.SucceededRebootRequired;

        public bool IsError => State == BatchInstallItemState.VerificationFailed
            || State == BatchInstallItemState.Failed;

        public bool CanOpenLog
        {
            get
            {
                // Before installation starts the button is off regardless of the file. Afterwards
                // file existence is checked only when this is read, and a log created later is not
                // picked up until State changes again.
                if (State == BatchInstallItemState.Pending || State == BatchInstallItemState.Verifying)
                {
                    return false;
                }

                return System.IO.File.Exists(Item.LogPath);
            }
        }

        public string OpenLogButtonText => _strings.OpenLogButton;

        public string StatusText
        {
            get
            {
                switch (State)
                {
                    case BatchInstallItemState.Pending:
                        return _strings.StatusPending;
                    case BatchInstallItemState.Verifying:
                        return _strings.StatusVerifying;
                    case BatchInstallItemState.Installing:
                        return _strings.StatusInstalling;
                    case BatchInstallItemState.Succeeded:
                        return _strings.StatusInstalled;
                    case BatchInstallItemState.SucceededRebootRequired:
                        return _strings.StatusRebootRequired;
                    case BatchInstallItemState.VerificationFailed:
                        return _strings.StatusVerificationFailed;
                    case BatchInstallItemState.Cancelled:
                        return _strings.StatusCancelled;
                    case BatchInstallItemState.Failed:
                        // A concurrent-install outcome gets its own message with no exit code
                        // attached.
                        if (_outcome?.Kind == MsiOutcomeKind.AnotherInstallInProgress)
                        {
                            return _strings.StatusAnotherInstallInProgress;
                        }

                        // An exit code of 5 gives StatusFailed followed by " (msiexec 5)". With a
                        // null outcome the parentheses hold just "msiexec ".
                        return _strings.StatusFailed + " (msiexec " + _outcome?.ExitCode + ")";
                    default:
                        return string.Empty;
                }
            }
        }

        public void UpdateProgress(BatchInstallItemState state, MsiExitOutcome outcome)
        {
            // The outcome is stored before State changes so that the StatusText notification
            // raised by the setter reads the new outcome. If the state is unchanged, no
            // notification fires.
            _outcome = outcome;
            State = state;
        }

        public void ApplyLocalization(UpdateManagerStrings strings)
        {
            // Title is not re-raised because it does not depend on the strings.
            _strings = strings;
            OnPropertyChanged(nameof(StatusText));
            OnPropertyChanged(nameof(OpenLogButtonText));
        }

        private void OpenLog()
        {
            // Checked again because the file may have disappeared since CanExecute was evaluated.
            if (!System.IO.File.Exists(Item.LogPath))
            {
                return;
            }

            try
            {
                // Shell execution opens the log in whatever application is associated with its
                // file type.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = Item.LogPath,
                    UseShellExecute = true,
                });
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception
                || ex is InvalidOperationException)
            {
                // The log could not be opened by the shell; the button stays a silent no-op.
            }
        }
    }

    /// <summary>
    /// View model driving the batch-install progress window: one row per job item,
    /// a close button that stays disabled while the install is running, and the
    /// language toggle.
    /// </summary>
    public sealed class BatchInstallViewModel : ObservableObject
    {
        private readonly InstallJob _job;
        private readonly BatchInstallExecutor _executor;
        private readonly Action _requestClose;
        private readonly string _failureDetail;

        private UiLanguage _language;
        private UpdateManagerStrings _strings;
        private string _summaryText;
        /// <summary>
        /// Starts true so Close is disabled from construction until RunAsync completes; the
        /// constructor clears it for an empty job.
        /// </summary>
        private bool _isRunning = true;
        /// <summary>
        /// Kept so a language switch can rebuild the final banner in the new language.
        /// </summary>
        private BatchInstallSummary _lastSummary;

        public BatchInstallViewModel(
            InstallJob job,
            UiLanguage language,
            Action requestClose,
            BatchInstallExecutor executor = null,
            string failureDetail = null)
        {
            _job = job;
            _language = language;
            _strings = UpdateManagerStrings.For(language);
            _requestClose = requestClose;
            _executor = executor;
            _failureDetail = failureDetail;

            CloseCommand = new RelayCommand(_requestClose, () => !IsRunning);
            // Flips between Ru and En; any language other than Ru switches to Ru.
            ToggleLanguageCommand = new RelayCommand(() => Language =
                Language == UiLanguage.Ru
                    ? UiLanguage.En
                    : UiLanguage.Ru, null);

            // A null or empty job gets no rows and an immediately closable window showing the
            // failure text.
            if (job == null || job.Items.Count == 0)
            {
                _isRunning = false;
                _summaryText = FailureText();
            }
            else
            {
                _summaryText = _strings.InstallRunningSubtitle;
                foreach (var item in job.Items)
                {
                    Items.Add(new BatchInstallItemViewModel(item, _strings));
                }
            }
        }

        public RelayCommand CloseCommand { get; }
        public RelayCommand ToggleLanguageCommand { get; }

        public ObservableCollection<BatchInstallItemViewModel> Items { get; } =
            new ObservableCollection<BatchInstallItemViewModel>();

        public UiLanguage Language
        {
            get => _language;
            private set
            {
                if (SetProperty(ref _language, value))
                {
                    _strings = UpdateManagerStrings.For(value);
                    OnPropertyChanged(nameof(Strings));
                    OnPropertyChanged(nameof(LanguageToggleText));
                    OnPropertyChanged(nameof(IsRussian));
                    // Banner priority on a language switch is the final summary first, then the
                    // running subtitle, then the failure text for an unusable job.
                    if (_lastSummary != null)
                    {
                        SummaryText = _strings.FormatSummaryBanner(
                            _lastSummary.SucceededCount,
                            _lastSummary.FailedCount,
                            _lastSummary.CancelledCount,
                            _lastSummary.RebootRequired);
                    }
                    else if (IsRunning && _job != null)
                    {
                        SummaryText = _strings.InstallRunningSubtitle;
                    }
                    else if (_job == null || _job.Items.Count == 0)
                    {
                        SummaryText = FailureText();
                    }

                    // Rows hold their own copy of the strings, so each one has to be told about
                    // the new set.
                    foreach (var item in Items)
                    {
                        item.ApplyLocalization(_strings);
                    }
                }
            }
        }

        public UpdateManagerStrings Strings => _strings;

        public string LanguageToggleText =>
            Language == UiLanguage.Ru ? "RU" : "EN";

        public bool IsRussian => Language == UiLanguage.Ru;

        public bool IsRunning
        {
            get => _isRunning;
            private set
            {
                if (SetProperty(ref _isRunning, value))
                {
                    CloseCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string SummaryText
        {
            get => _summaryText;
            private set => SetProperty(ref _summaryText, value);
        }

        private string FailureText()
        {
            // For a detail of "x" this yields InstallRefusedError followed by " (x)"; blank or
            // whitespace detail falls back to InvalidJobError.
            if (!string.IsNullOrWhiteSpace(_failureDetail))
            {
                return _strings.InstallRefusedError + " (" + _failureDetail + ")";
            }

            return _strings.InvalidJobError;
        }

        /// <summary>
        /// Executes the job's items and re-enables the close button once a final summary is in place.
        /// </summary>
        public async System.Threading.Tasks.Task RunAsync()
        {
            // With no executor the run just ends and the running subtitle stays in place.
            if (_job == null || _job.Items.Count == 0 || _executor == null)
            {
                IsRunning = false;
                return;
            }

            // Progress<T> captures the current SynchronizationContext, so reports reach the rows
            // on the thread that called RunAsync when it has a context.
            var progress = new Progress<BatchInstallProgress>(p =>
            {
                // Reports with an index outside the row list are ignored.
                if (p.ItemIndex >= 0 && p.ItemIndex < Items.Count)
                {
                    Items[p.ItemIndex].UpdateProgress(p.State, p.Outcome);
                }
            });

            try
            {
                // The run is started with CancellationToken.None, so nothing here can cancel it.
                var summary = await _executor.ExecuteAsync(
                    _job, progress, System.Threading.CancellationToken.None);
                _lastSummary = summary;
                SummaryText = _strings.FormatSummaryBanner(
                    summary.SucceededCount,
                    summary.FailedCount,
                    summary.CancelledCount,
                    summary.RebootRequired);
            }
            finally
            {
                // Runs even if the executor throws, so Close is re-enabled, while the exception
                // still propagates to the caller.
                IsRunning = false;
            }
        }
    }
}
