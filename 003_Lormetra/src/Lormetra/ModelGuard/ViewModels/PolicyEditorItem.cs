/*
 * Holds the editable state of one policy for a WPF editor. The constructor copies a PolicySettings
 * into fields and an approved-paths collection. Bound setters change those fields and announce the
 * computed properties that depend on them. ToSettings builds a new PolicySettings from the current
 * state. Mode and SelectedModeOption are kept pointing at the same entry of ModeOptions, each
 * setter updating the other. RefreshLocalized re-reads the translated texts after a language
 * change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lormetra.ModelGuard.Core.Policies;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Windows.Media;
using AccessPolicy;
using App.Updates;
using Lormetra.ModelGuard.Core.Localization;

namespace Lormetra.ModelGuard.ViewModels
{
    public sealed class PolicyEditorItem : ObservableObject
    {
        private PolicyMode _mode;
        private PolicyModeOption _selectedModeOption;
        private string _displayName;
        private string _description;
        private IReadOnlyList<PolicyModeOption> _modeOptions;
        private string _notificationMessage;
        private bool _useCustomNotification;
        private bool _requireJustification;
        private int _minJustificationLength;
        private string _selectedApprovedPath;

        public PolicyEditorItem(PolicySettings settings, IReadOnlyList<PolicyModeOption> modeOptions)
        {
            Id = settings.Id;
            _modeOptions = modeOptions;
            _displayName = PolicyContext.Translate(settings.Id);
            _description = PolicyContext.TranslateDirect(settings.Id);
            _mode = settings.Mode;
            // First throws InvalidOperationException when modeOptions has no entry for the stored
            // mode, so the supplied options must cover every mode a settings object can carry.
            _selectedModeOption = modeOptions.First(o => o.Mode == settings.Mode);

            // A new dictionary, so adding or removing entries here does not touch
            // settings.Parameters; ToSettings copies it again before adding its own keys.
            Parameters = new Dictionary<string, object>(settings.Parameters);
            _notificationMessage = settings.GetNotificationMessage();
            // The custom notification starts enabled only when the stored message has
            // non-whitespace text.
            _useCustomNotification = !string.IsNullOrWhiteSpace(_notificationMessage);
            _requireJustification = settings.RequiresJustification();
            _minJustificationLength = settings.GetMinJustificationLength(10);

            // Approved folders come from the "approvedPaths" parameter, the same key ToSettings
            // writes back.
            ApprovedPaths = new ObservableCollection<string>(settings.GetStringList("approvedPaths"));
            AddApprovedPathCommand = new RelayCommand(AddApprovedPath);
            // Remove is enabled only while a non-blank path is selected; the SelectedApprovedPath
            // setter makes the command re-check this.
            RemoveApprovedPathCommand = new RelayCommand(RemoveApprovedPath, () => !string.IsNullOrWhiteSpace(SelectedApprovedPath));
        }

        public string Id { get; }
        public string DisplayName => _displayName;
        public string Description => _description;
        public IReadOnlyList<PolicyModeOption> ModeOptions => _modeOptions;
        public Dictionary<string, object> Parameters { get; }

        /// <summary>True only for the approved family load paths rule.</summary>
        public bool ShowApprovedPathsEditor =>
            string.Equals(Id, PolicyIds.LoadFamilyApprovedPaths, StringComparison.OrdinalIgnoreCase);

        /// <summary>The approved folders edited for that rule.</summary>
        public ObservableCollection<string> ApprovedPaths { get; }

        public string SelectedApprovedPath
        {
            get => _selectedApprovedPath;
            set
            {
                // NotifyCanExecuteChanged runs only when the value really changed, prompting bound
                // controls to re-query CanExecute.
                if (SetProperty(ref _selectedApprovedPath, value))
                    RemoveApprovedPathCommand.NotifyCanExecuteChanged();
            }
        }

        public RelayCommand AddApprovedPathCommand { get; }
        public RelayCommand RemoveApprovedPathCommand { get; }

        public PolicyMode Mode
        {
            get => _mode;
            set
            {
                // Once the field changes, every computed property that reads Mode is announced so
                // its bindings refresh.
                if (!SetProperty(ref _mode, value)) return;
                OnPropertyChanged(nameof(ModeEffect));
                OnPropertyChanged(nameof(ModeIndicatorBrush));
                OnPropertyChanged(nameof(ShowCustomNotificationToggle));
                OnPropertyChanged(nameof(ShowNotificationMessage));
                OnPropertyChanged(nameof(ShowJustifyParameters));
                OnPropertyChanged(nameof(ShowMinJustificationLength));
                // Syncs the selected option by writing the field directly rather than calling the
                // SelectedModeOption setter. The reference check skips a redundant notification
                // when that setter started this change.
                var match = ModeOptions.FirstOrDefault(o => o.Mode == value);
                if (match != null && !ReferenceEquals(_selectedModeOption, match))
                {
                    _selectedModeOption = match;
                    OnPropertyChanged(nameof(SelectedModeOption));
                }
            }
        }

        public PolicyModeOption SelectedModeOption
        {
            get => _selectedModeOption;
            set
            {
                // Null selections are ignored. Setting Mode then raises the dependent
                // notifications, and its sync step finds this option already selected.
                if (value == null || !SetProperty(ref _selectedModeOption, value)) return;
                Mode = value.Mode;
            }
        }

        public string NotificationMessage
        {
            get => _notificationMessage;
            // Null is stored as an empty string, so ToSettings can trim the value without a null
            // check.
            set => SetProperty(ref _notificationMessage, value ?? string.Empty);
        }

        public bool UseCustomNotification
        {
            get => _useCustomNotification;
            set
            {
                if (!SetProperty(ref _useCustomNotification, value)) return;
                // Turning the custom notification off also clears its text, so turning it back on
                // starts empty.
                if (!value) NotificationMessage = string.Empty;
                OnPropertyChanged(nameof(ShowNotificationMessage));
            }
        }

        public bool RequireJustification
        {
            get => _requireJustification;
            set
            {
                if (!SetProperty(ref _requireJustification, value)) return;
                OnPropertyChanged(nameof(ModeEffect));
                OnPropertyChanged(nameof(ShowMinJustificationLength));
            }
        }

        public int MinJustificationLength
        {
            get => _minJustificationLength;
            // Negative lengths are clamped; for example, -5 is stored as 0.
            set => SetProperty(ref _minJustificationLength, value < 0 ? 0 : value);
        }

        /// <summary>
        /// Only Justify and StrictBlock show a notification, so only they offer a custom one.
        /// </summary>
        public bool ShowCustomNotificationToggle =>
            Mode == PolicyMode.Justify || Mode == PolicyMode.StrictBlock;

        public bool ShowNotificationMessage => ShowCustomNotificationToggle && UseCustomNotification;
        public bool ShowJustifyParameters => Mode == PolicyMode.Justify;
        /// <summary>
        /// Example: Justify with RequireJustification false shows the justify parameters but hides
        /// the minimum length field.
        /// </summary>
        public bool ShowMinJustificationLength => Mode == PolicyMode.Justify && RequireJustification;

        /// <summary>
        /// Depends on both Mode and RequireJustification, which is why both setters announce
        /// ModeEffect.
        /// </summary>
        public string ModeEffect => PolicyContext.Translate(Mode, RequireJustification);

        public Brush ModeIndicatorBrush
        {
            get
            {
                // Any other mode falls through to the grey fallback brush.
                switch (Mode)
                {
                    case PolicyMode.Disabled:
                        return AllowedBrush;
                    case PolicyMode.Justify:
                        return JustifyBrush;
                    case PolicyMode.StrictBlock:
                        return BlockedBrush;
                    default:
                        return FallbackBrush;
                }
            }
        }

        /// <summary>
        /// Created once and shared by every item; freezing makes the brushes read-only and usable
        /// from any thread.
        /// </summary>
        private static readonly Brush AllowedBrush = CreateFrozenBrush(PolicyContext.GetModeColor(PolicyMode.Disabled));
        private static readonly Brush JustifyBrush = CreateFrozenBrush(PolicyContext.GetModeColor(PolicyMode.Justify));
        private static readonly Brush BlockedBrush = CreateFrozenBrush(PolicyContext.GetModeColor(PolicyMode.StrictBlock));
        private static readonly Brush FallbackBrush = CreateFrozenBrush("#FF555555");

        public void RefreshLocalized()
        {
            // Repeats the constructor's translation calls with the stored Id, now in the current
            // language.
            _displayName = PolicyContext.Translate(Id);
            _description = PolicyContext.TranslateDirect(Id);
            OnPropertyChanged(nameof(DisplayName));
            OnPropertyChanged(nameof(Description));
            // Effect text and mode-option strings depend on the language
            OnPropertyChanged(nameof(ModeEffect));
            OnPropertyChanged(nameof(Mode));
        }

        public PolicySettings ToSettings()
        {
            // When the toggle is off, the message is always empty whatever text is stored;
            // whitespace-only text also ends up empty after Trim.
            var notification = UseCustomNotification ? (NotificationMessage ?? string.Empty).Trim() : string.Empty;
            // These three keys overwrite any entries of the same name copied from Parameters.
            var parameters = new Dictionary<string, object>(Parameters)
            {
                ["notificationMessage"] = notification,
                ["requireJustification"] = RequireJustification,
                ["minJustificationLength"] = MinJustificationLength
            };
            // approvedPaths is written only for the approved-paths rule; for other rules, any
            // copied value is kept as it was. ToList stores a snapshot of the collection.
            if (ShowApprovedPathsEditor)
                parameters["approvedPaths"] = ApprovedPaths.ToList();
            return new PolicySettings { Id = Id, Mode = Mode, Parameters = parameters };
        }

        private void AddApprovedPath()
        {
            var folder = FolderPicker.PickFolder(T("FolderPicker_SelectApprovedFamilyPath"));
            if (string.IsNullOrWhiteSpace(folder)) return;
            // Trailing separators are stripped, so "C:\Families\" and "C:\Families" become the
            // same entry; a drive root such as "C:\" becomes "C:".
            var normalized = folder.Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Duplicates are matched case-insensitively against the normalized form, and a folder
            // already listed is skipped without notice.
            if (ApprovedPaths.Any(p => string.Equals(p, normalized, StringComparison.OrdinalIgnoreCase))) return;
            ApprovedPaths.Add(normalized);
        }

        private void RemoveApprovedPath()
        {
            if (string.IsNullOrWhiteSpace(SelectedApprovedPath)) return;
            var value = SelectedApprovedPath;
            ApprovedPaths.Remove(value);
            // Clearing the selection goes through the setter, which disables the remove command
            // again.
            SelectedApprovedPath = null;
        }

        private static string T(string key)
        {
            // Lookup order: the custom translator's non-null result, then the English catalog, and
            // finally the key itself.
            return PolicyContext.CustomTranslator?.Localize(key)
                   ?? (UiStringCatalog.English.TryGetValue(key, out var s) ? s : key);
        }

        private static Brush CreateFrozenBrush(string hex)
        {
            // Parses the hex colour string; the cast expects the converter to return a
            // SolidColorBrush.
            var brush = (SolidColorBrush)new BrushConverter().ConvertFromString(hex);
            brush.Freeze();
            return brush;
        }
    }
}
