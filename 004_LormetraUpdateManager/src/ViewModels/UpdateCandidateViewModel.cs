/*
 * Wraps one update candidate for data binding. Read-only properties project the candidate's
 * product and notice, and display text is built from a replaceable strings object. The download
 * flow drives a group of progress and error properties that only these state methods can change.
 * Accepted selection changes go back to the owner through a callback supplied at construction.
 */
using System;
using System.Collections.Generic;
using Lormetra.UpdateManager.Core;
using Lormetra.UpdateManager.Infrastructure;

namespace Lormetra.UpdateManager.ViewModels
{
    public sealed class UpdateCandidateViewModel : ObservableObject
    {
        /// <summary>
        /// Invoked only when IsSelected actually changes. It is not invoked for rejected or
        /// repeated writes.
        /// </summary>
        private readonly Action _onSelectionChanged;
        private UpdateManagerStrings _strings;
        private bool _isSelected;
        private bool _showDownloadProgress;
        private double _downloadPercent;
        private bool _isIndeterminate;
        private bool _hasError;
        private string _statusText = string.Empty;
        private string _errorText = string.Empty;

        public UpdateCandidateViewModel(
            PluginUpdateCandidate candidate,
            UpdateManagerStrings strings,
            Action onSelectionChanged)
        {
            Candidate = candidate ?? throw new ArgumentNullException(nameof(candidate));
            _strings = strings ?? throw new ArgumentNullException(nameof(strings));
            _onSelectionChanged = onSelectionChanged ?? throw new ArgumentNullException(nameof(onSelectionChanged));

            // Auto-install needs a hash that TryNormalize accepts, and the normalized value itself
            // is discarded. If the hash is rejected, a download URL in the notice still makes the
            // item manual-download only.
            CanAutoInstall = Lormetra.Updater.Sha256Hex.TryNormalize(candidate.Notice.Sha256, out _);
            // Writes the field directly, so the setter's guard and callback are bypassed. A
            // mandatory candidate with a valid hash therefore starts selected and can never be
            // deselected.
            _isSelected = CanAutoInstall;
        }

        public PluginUpdateCandidate Candidate { get; }

        public string PluginName => Candidate.Product.PluginName;

        public string DisplayName => Candidate.Product.DisplayName;

        public string VersionTransition =>
            $"{Candidate.Notice.InstalledVersion}  →  {Candidate.Notice.Version}";

        public bool IsMandatory => Candidate.Notice.IsMandatory;

        public bool CanSkip => !IsMandatory;

        public bool CanAutoInstall { get; }

        /// <summary>
        /// Mandatory items stay locked in their initial state: selected with a valid hash,
        /// unselected without one.
        /// </summary>
        public bool CanToggleSelection => CanAutoInstall && !IsMandatory;

        public bool ManualDownloadOnly => !CanAutoInstall && !string.IsNullOrWhiteSpace(Candidate.Notice.DownloadUrl);

        public IReadOnlyList<string> ChangelogLines => Candidate.Notice.ChangelogLines;

        public bool HasChangelog => Candidate.Notice.ChangelogLines.Count > 0;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Writes are silently dropped when toggling isn't allowed, and no change notice is
                // raised.
                if (!CanToggleSelection)
                {
                    return;
                }

                // The callback runs only when SetProperty reports a real change, so setting the
                // same value twice fires it once.
                if (SetProperty(ref _isSelected, value))
                {
                    _onSelectionChanged();
                }
            }
        }

        public bool ShowDownloadProgress
        {
            get => _showDownloadProgress;
            private set => SetProperty(ref _showDownloadProgress, value);
        }

        public double DownloadPercent
        {
            get => _downloadPercent;
            private set => SetProperty(ref _downloadPercent, value);
        }

        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            private set => SetProperty(ref _isIndeterminate, value);
        }

        public string StatusText
        {
            get => _statusText;
            private set => SetProperty(ref _statusText, value);
        }

        public bool HasError
        {
            get => _hasError;
            private set => SetProperty(ref _hasError, value);
        }

        public string ErrorText
        {
            get => _errorText;
            private set => SetProperty(ref _errorText, value);
        }

        public string RevitYearsText =>
            $"{_strings.RevitYearsPrefix} {string.Join(", ", Candidate.TargetRevitYears)}";

        /// <summary>
        /// Yields null rather than a bare prefix when the notice has no release date.
        /// </summary>
        public string ReleaseDateText =>
            Candidate.Notice.ReleaseDate is { } releaseDate
                ? $"{_strings.ReleaseDatePrefix} {releaseDate:yyyy-MM-dd}"
                : null;

        public string MandatoryBadgeText => _strings.MandatoryBadge;

        public string MandatoryTooltipText => _strings.MandatoryTooltip;

        public string SkipButtonText => _strings.SkipVersionButton;

        public string ManualDownloadButtonText => _strings.ManualDownloadButton;

        public string ManualDownloadHintText => _strings.ManualDownloadHint;

        /// <summary>
        /// Replacing _strings refreshes nothing by itself, so each property derived from it is
        /// re-announced by name. Any new string-based property must be added to this list.
        /// </summary>
        public void ApplyLocalization(UpdateManagerStrings strings)
        {
            _strings = strings;
            OnPropertyChanged(nameof(RevitYearsText));
            OnPropertyChanged(nameof(ReleaseDateText));
            OnPropertyChanged(nameof(MandatoryBadgeText));
            OnPropertyChanged(nameof(MandatoryTooltipText));
            OnPropertyChanged(nameof(SkipButtonText));
            OnPropertyChanged(nameof(ManualDownloadButtonText));
            OnPropertyChanged(nameof(ManualDownloadHintText));
        }

        /// <summary>
        /// Clears any earlier error first, so a retry after SetError shows progress again.
        /// </summary>
        public void SetDownloading(long bytesReceived, long? totalBytes)
        {
            HasError = false;
            ErrorText = string.Empty;
            ShowDownloadProgress = true;

            // A positive total gives a determinate bar. For example, 5,242,880 of 10,485,760 bytes
            // gives 50%, shown as (5.0 / 10.0 MB). The clamp holds 0–100 even if more bytes arrive
            // than announced.
            if (totalBytes.HasValue && totalBytes.Value > 0)
            {
                IsIndeterminate = false;
                var percent = Math.Min(100d, Math.Max(0d, bytesReceived * 100d / totalBytes.Value));
                DownloadPercent = percent;
                StatusText = $"{_strings.StatusDownloading} ({FormatMegabytes(bytesReceived)} / {FormatMegabytes(totalBytes.Value)} MB)";
                return;
            }

            // A missing or zero total falls back to an indeterminate bar that shows only the
            // received amount, which avoids dividing by zero.
            IsIndeterminate = true;
            DownloadPercent = 0;
            StatusText = $"{_strings.StatusDownloading} ({FormatMegabytes(bytesReceived)} MB)";
        }

        /// <summary>
        /// Changes only the bar mode and status text. DownloadPercent and any error fields keep
        /// their values.
        /// </summary>
        public void SetVerifying()
        {
            ShowDownloadProgress = true;
            IsIndeterminate = true;
            StatusText = _strings.StatusVerifying;
        }

        public void SetVerified()
        {
            ShowDownloadProgress = true;
            IsIndeterminate = false;
            DownloadPercent = 100;
            StatusText = _strings.StatusVerified;
        }

        /// <summary>
        /// Hides the bar but leaves StatusText and DownloadPercent as they were. Only ResetProgress
        /// clears them.
        /// </summary>
        public void SetError(string message)
        {
            ShowDownloadProgress = false;
            IsIndeterminate = false;
            HasError = true;
            ErrorText = message;
        }

        public void ResetProgress()
        {
            ShowDownloadProgress = false;
            IsIndeterminate = false;
            DownloadPercent = 0;
            StatusText = string.Empty;
            HasError = false;
            ErrorText = string.Empty;
        }

        /// <summary>
        /// Divides by 1024², so 1,572,864 bytes gives 1.5. The "0.0" format uses the current
        /// culture's decimal separator.
        /// </summary>
        private static string FormatMegabytes(long bytes)
            => (bytes / (1024.0 * 1024.0)).ToString("0.0");
    }
}
