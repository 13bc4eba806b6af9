/*
 * Hub window state for segments. It owns the catalog, schedule, display and help section view
 * models and wires their status callbacks, help navigation and shared Revit-action gate. It also
 * holds the busy flag and the status message shared by all sections. The navigation lists are
 * rebuilt from localized strings whenever the language changes. SelectedSection decides which
 * section is visible and asks the host to refresh display or schedule data when those sections are
 * entered. An optional license manager adds an indicator and a license dialog, and an optional
 * settings store persists the update-check toggle. Dispose detaches the language and license
 * handlers and disposes the catalog, schedule and display sections.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lormetra.Licensing;
using LicenseManager = Lormetra.Licensing.LicenseManager;
using Lormetra.Licensing.UI;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Lormetra.Segments.UI.Hub;

namespace Lormetra.Segments.UI.ViewModels.Hub
{
    public sealed class SegmentsHubViewModel : ObservableObject, IDisposable
    {
        private readonly ILocalizationService _localization;
        private readonly IUserSettingsStore? _userSettingsStore;
        private readonly LicenseManager? _licenseManager;
        /// <summary>
        /// Stored so Dispose can unsubscribe the same delegate instance. It is null when no license
        /// manager is given.
        /// </summary>
        private readonly PropertyChangedEventHandler? _licensePropertyChangedHandler;
        private string _statusMessage;
        private bool _isBusy;
        private bool _updateChecksEnabled;

        public SegmentsHubViewModel(
            ILocalizationService localization,
            CatalogSectionViewModel catalogSection,
            ScheduleSectionViewModel scheduleSection,
            DisplaySectionViewModel displaySection,
            HelpSectionViewModel helpSection,
            LicenseManager? licenseManager = null,
            IUserSettingsStore? userSettingsStore = null)
        {
            _localization = localization ?? throw new ArgumentNullException(nameof(localization));
            _userSettingsStore = userSettingsStore;
            _licenseManager = licenseManager;
            // Read from the store once, here. With no store, update checks default to enabled.
            // Later changes are saved by the UpdateChecksEnabled setter.
            _updateChecksEnabled = userSettingsStore?.Load().UpdateChecksEnabled ?? true;
            CatalogSection = catalogSection ?? throw new ArgumentNullException(nameof(catalogSection));
            ScheduleSection = scheduleSection ?? throw new ArgumentNullException(nameof(scheduleSection));
            DisplaySection = displaySection ?? throw new ArgumentNullException(nameof(displaySection));
            HelpSection = helpSection ?? throw new ArgumentNullException(nameof(helpSection));

            Sections = new ObservableCollection<HubSectionItem>();
            HelpSections = new ObservableCollection<HubSectionItem>();

            CloseCommand = new RelayCommand(ExecuteClose);
            OpenLicenseCommand = new RelayCommand(OpenLicense);
            // The returned task is discarded, so the command returns as soon as the callback has
            // been started.
            CheckUpdatesNowCommand = new RelayCommand(() => _ = ExecuteCheckUpdatesNowAsync());

            // Every section reports through the hub, so one StatusMessage serves them all.
            CatalogSection.SetStatus = SetStatus;
            CatalogSection.OnNavigateToLengthColorHelp = () => NavigateToHelp(HelpTopicId.LengthColor);
            CatalogSection.OnNavigateToCreateHelp = () => NavigateToHelp(HelpTopicId.Create);
            ScheduleSection.OnNavigateToSchedulesHelp = () => NavigateToHelp(HelpTopicId.Schedules);
            DisplaySection.OnNavigateToDisplayHelp = () => NavigateToHelp(HelpTopicId.Display);
            // One gate is shared by the three sections. Revit actions are allowed only when the
            // hub is not busy and there is either no license manager or a licensed state. SetBusy
            // and NotifyLicenseChanged tell the sections to re-evaluate it.
            Func<bool> revitActionsAllowed = () => !IsBusy && (_licenseManager == null || _licenseManager.State.IsLicensed);
            CatalogSection.AttachRevitActionGate(revitActionsAllowed);
            ScheduleSection.AttachRevitActionGate(revitActionsAllowed);
            DisplaySection.AttachRevitActionGate(revitActionsAllowed);

            // Fills the navigation lists with titles in the current language before subscribing to
            // language changes.
            RebuildSections();
            _localization.LanguageChanged += OnLanguageChanged;
            if (_licenseManager != null)
            {
                // The handler posts NotifyLicenseChanged to the application dispatcher rather than
                // raising notifications directly. When there is no current Application, nothing is
                // posted.
                _licensePropertyChangedHandler = (_, _) =>
                    System.Windows.Application.Current?.Dispatcher.InvokeAsync(NotifyLicenseChanged);
                _licenseManager.State.PropertyChanged += _licensePropertyChangedHandler;
            }
        }

        public CatalogSectionViewModel CatalogSection { get; }
        public ScheduleSectionViewModel ScheduleSection { get; }
        public DisplaySectionViewModel DisplaySection { get; }
        public HelpSectionViewModel HelpSection { get; }

        public ObservableCollection<HubSectionItem> Sections { get; }
        public ObservableCollection<HubSectionItem> HelpSections { get; }

        public bool IsRussianSelected
        {
            get => _localization.Language == PluginLanguage.Russian;
            set
            {
                // Assigning the current language does nothing. Otherwise true switches to Russian
                // and false to English. The resulting LanguageChanged event raises this property's
                // change through OnLanguageChanged.
                if (value == IsRussianSelected)
                {
                    return;
                }

                _localization.SetLanguage(value ? PluginLanguage.Russian : PluginLanguage.English, true);
            }
        }

        public string ButtonClose => _localization.Current.ButtonClose;

        /// <summary>
        /// These labels are chosen directly by language, not taken from _localization.Current. That
        /// is why OnLanguageChanged raises their changes explicitly.
        /// </summary>
        public string UpdateChecksLabel =>
            _localization.Language == PluginLanguage.Russian
                ? "Обновления"
                : "Updates";

        public string CheckUpdatesNowLabel =>
            _localization.Language == PluginLanguage.Russian
                ? "Проверить"
                : "Check now";

        public string CheckUpdatesNowTooltip =>
            _localization.Language == PluginLanguage.Russian
                ? "Проверить обновления плагинов Lormetra прямо сейчас."
                : "Check for Lormetra plugin updates now.";

        private Func<Task>? _onCheckUpdatesNowAsync;

        /// <summary>
        /// Host-supplied update check. Setting it also raises CanCheckUpdatesNow, which is true
        /// only while a callback is set.
        /// </summary>
        public Func<Task>? OnCheckUpdatesNowAsync
        {
            get => _onCheckUpdatesNowAsync;
            set
            {
                if (!SetProperty(ref _onCheckUpdatesNowAsync, value))
                {
                    return;
                }

                OnPropertyChanged(nameof(CanCheckUpdatesNow));
            }
        }

        public bool CanCheckUpdatesNow => OnCheckUpdatesNowAsync != null;

        public RelayCommand CheckUpdatesNowCommand { get; }

        public string UpdateChecksTooltip =>
            _localization.Language == PluginLanguage.Russian
                ? "Проверять новые версии плагина: при запуске Revit проверяется наличие "
                  + "обновлений на updates.example. Передаются только название плагина и его "
                  + "версия. Действует со следующего запуска Revit."
                : "Check for new plugin versions: on Revit startup the plugin checks for "
                  + "updates on updates.example. Only the plugin name and its version are sent. "
                  + "Applies from the next Revit start.";

        public bool UpdateChecksEnabled
        {
            get => _updateChecksEnabled;
            set
            {
                // Saves only when the value actually changed and a store exists. The current
                // settings are loaded and only the update-check flag is replaced before saving, so
                // other stored settings are kept.
                if (!SetProperty(ref _updateChecksEnabled, value))
                {
                    return;
                }

                if (_userSettingsStore != null)
                {
                    var settings = _userSettingsStore.Load()
                        .WithUpdateChecksEnabled(value);
                    _userSettingsStore.Save(settings);
                }
            }
        }

        private HubSection _selectedSection = HubSection.Catalog;

        public HubSection SelectedSection
        {
            get => _selectedSection;
            set
            {
                // An unchanged value returns before any notification or refresh callback.
                if (!SetProperty(ref _selectedSection, value))
                {
                    return;
                }

                OnPropertyChanged(nameof(SelectedSectionItem));
                OnPropertyChanged(nameof(SelectedHelpSectionItem));
                OnPropertyChanged(nameof(IsCatalogSection));
                OnPropertyChanged(nameof(IsScheduleSection));
                OnPropertyChanged(nameof(IsDisplaySection));
                OnPropertyChanged(nameof(IsHelpSection));
                // The host is asked to reload display targets or schedule groups every time that
                // section is entered.
                if (value == HubSection.Display)
                {
                    OnRefreshDisplayTargets?.Invoke();
                }

                if (value == HubSection.Schedule)
                {
                    OnRefreshScheduleGroups?.Invoke();
                }
            }
        }

        public HubSectionItem? SelectedSectionItem
        {
            get
            {
                // Help has no item in Sections, so the primary list shows no selection while Help
                // is active.
                if (SelectedSection == HubSection.Help)
                {
                    return null;
                }

                // Falls back to the first item, then to a new Catalog item, so the getter never
                // returns null outside Help. For example, Schedule resolves to the item at index
                // 1.
                var section = NormalizePrimaryNavSection(SelectedSection);
                return Sections.FirstOrDefault(item => item.Section == section)
                    ?? Sections.FirstOrDefault()
                    ?? new HubSectionItem(HubSection.Catalog, _localization.Current.SectionCatalog);
            }
            set
            {
                // Null assignments, as when a list deselects, are ignored, so the section never
                // clears.
                if (value != null)
                {
                    SelectedSection = value.Section;
                }
            }
        }

        public HubSectionItem? SelectedHelpSectionItem
        {
            // HelpSections holds a single item, which is selected exactly while Help is the
            // section.
            get => SelectedSection == HubSection.Help
                ? HelpSections.FirstOrDefault()
                : null;
            set
            {
                // Any non-null item switches to Help, whichever item it is.
                if (value != null)
                {
                    SelectedSection = HubSection.Help;
                }
            }
        }

        public bool IsCatalogSection => SelectedSection == HubSection.Catalog;
        public bool IsScheduleSection => SelectedSection == HubSection.Schedule;
        public bool IsDisplaySection => SelectedSection == HubSection.Display;
        public bool IsHelpSection => SelectedSection == HubSection.Help;

        public string? StatusMessage
        {
            get => _statusMessage;
            private set => SetProperty(ref _statusMessage, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            // This setter raises only IsBusy. SetBusy is the path that also refreshes
            // IsInteractive and section availability.
            private set => SetProperty(ref _isBusy, value);
        }

        public bool IsInteractive => !IsBusy;

        public RelayCommand CloseCommand { get; }

        public Window? OwnerWindow
        {
            // The getter reads the catalog section's owner. The setter gives the same window to
            // all three sections.
            get => CatalogSection.OwnerWindow;
            set
            {
                CatalogSection.OwnerWindow = value;
                DisplaySection.OwnerWindow = value;
                ScheduleSection.OwnerWindow = value;
            }
        }

        public Action? RefreshPlacementOptions { get; set; }
        public Action? RefreshCatalog { get; set; }
        /// <summary>
        /// Invoked by SelectedSection when Schedule or Display is entered, and by OnLanguageChanged
        /// for a visible Display section. When null, the refresh is skipped.
        /// </summary>
        public Action? OnRefreshScheduleGroups { get; set; }
        public Action? OnRefreshDisplayTargets { get; set; }

        public Action? OnRequestClose { get; set; }

        public void SetStatus(string? message) => StatusMessage = message;

        internal void SetBusy(bool isBusy)
        {
            // Returns early when the value is unchanged, so the sections are not notified for a
            // repeat value.
            if (!SetProperty(ref _isBusy, isBusy, nameof(IsBusy)))
            {
                return;
            }

            OnPropertyChanged(nameof(IsInteractive));
            CatalogSection.NotifyRevitActionAvailabilityChanged();
            ScheduleSection.NotifyRevitActionAvailabilityChanged();
            DisplaySection.NotifyRevitActionAvailabilityChanged();
        }

        public void NavigateToHelp(HelpTopicId topicId)
        {
            // The section switches before the topic is selected.
            SelectedSection = HubSection.Help;
            HelpSection.SelectTopic(topicId);
        }

        /// <summary>
        /// Edit entry points are forwarded to CatalogSection, which keeps all edit state.
        /// </summary>
        public void BeginTypeEdit(
            SegmentDefinition definition,
            double? lengthGroupFeet = null,
            IReadOnlyList<Guid>? targetSegmentIdsForLengthEdit = null) =>
            CatalogSection.BeginTypeEdit(definition, lengthGroupFeet, targetSegmentIdsForLengthEdit);

        public void BeginPlateEdit(
            CatalogPlateEditTarget target,
            SegmentDefinition definition) =>
            CatalogSection.BeginPlateEdit(target, definition);

        public void EndTypeEdit() => CatalogSection.EndTypeEdit();

        public void EndPlateEdit() => CatalogSection.EndPlateEdit();

        public void LoadScheduleGroups(IEnumerable<ScheduleGroupRowViewModel> groups) =>
            ScheduleSection.LoadScheduleGroups(groups);

        public void LoadDisplayTargets(IEnumerable<DisplayTargetItemViewModel> targets) =>
            DisplaySection.LoadDisplayTargets(targets);

        public IReadOnlyList<long> GetSelectedDisplayTargetIds() =>
            DisplaySection.GetSelectedDisplayTargetIds();

        public LicenseState? LicenseState => _licenseManager?.State;

        /// <summary>
        /// Visible when unlicensed or when DaysLeft is 3 or less. With no manager, both lifted
        /// comparisons against null are false, so the indicator is hidden. For example, a licensed
        /// state with DaysLeft 2 is visible and amber.
        /// </summary>
        public bool IsLicenseIndicatorVisible =>
            _licenseManager?.State.IsLicensed == false || _licenseManager?.State.DaysLeft <= 3;

        /// <summary>
        /// Red when unlicensed; amber in every other case, including when there is no manager. A
        /// new brush is created on each read.
        /// </summary>
        public System.Windows.Media.Brush LicenseIndicatorBrush =>
            _licenseManager?.State.IsLicensed == false
                ? new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0xEF, 0x44, 0x44)) // red
                : new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0xF5, 0x9E, 0x0B)); // amber (3 дня)

        public string LicenseTooltip
        {
            get
            {
                var ru = _localization.Language == PluginLanguage.Russian;
                // Without a manager the tooltip is empty. The unlicensed message takes precedence
                // over the expiry warning.
                if (_licenseManager == null) return string.Empty;
                var state = _licenseManager.State;
                if (!state.IsLicensed)
                    return ru ? "Лицензия не активна" : "License is not active";
                // For example, DaysLeft 3 gives "License expires in 3 days" in English.
                if (state.DaysLeft <= 3)
                    return ru
                        ? $"Лицензия истекает через {state.DaysLeft} дн."
                        : $"License expires in {state.DaysLeft} days";
                return ru ? "Лицензия активна" : "License active";
            }
        }

        public string LicenseNavLabel =>
            _localization.Language == PluginLanguage.Russian ? "Лицензия" : "License";

        public RelayCommand OpenLicenseCommand { get; }

        private void OpenLicense()
        {
            if (_licenseManager == null) return;

            var licenseWindow = new LicenseWindow(
                _licenseManager,
                _localization.Language == PluginLanguage.Russian);

            // The owner is the hub's OwnerWindow if set, otherwise the application's active
            // window, otherwise none.
            if (OwnerWindow != null)
            {
                licenseWindow.Owner = OwnerWindow;
            }
            else
            {
                var app = System.Windows.Application.Current;
                var owner = app?.Windows.OfType<System.Windows.Window>()
                    .FirstOrDefault(w => w.IsActive);
                if (owner != null) licenseWindow.Owner = owner;
            }

            // A language toggle inside the dialog is applied to the plugin only when it differs,
            // so no redundant LanguageChanged is raised.
            licenseWindow.LanguageChanged += (_, isRu) =>
            {
                var lang = isRu ? PluginLanguage.Russian : PluginLanguage.English;
                if (_localization.Language != lang)
                    _localization.SetLanguage(lang, true);
            };

            // ShowDialog blocks until the dialog closes. License properties are then refreshed
            // whether or not the state handler fired.
            licenseWindow.ShowDialog();
            NotifyLicenseChanged();
        }

        /// <summary>
        /// Licensing feeds the shared gate, so the sections re-evaluate their Revit actions here as
        /// well as the indicator properties being raised.
        /// </summary>
        private void NotifyLicenseChanged()
        {
            OnPropertyChanged(nameof(LicenseState));
            OnPropertyChanged(nameof(IsLicenseIndicatorVisible));
            OnPropertyChanged(nameof(LicenseIndicatorBrush));
            OnPropertyChanged(nameof(LicenseTooltip));
            OnPropertyChanged(nameof(LicenseNavLabel));
            CatalogSection.NotifyRevitActionAvailabilityChanged();
            ScheduleSection.NotifyRevitActionAvailabilityChanged();
            DisplaySection.NotifyRevitActionAvailabilityChanged();
        }

        private void OnLanguageChanged()
        {
            OnPropertyChanged(nameof(IsRussianSelected));
            OnPropertyChanged(nameof(ButtonClose));
            OnPropertyChanged(nameof(UpdateChecksLabel));
            OnPropertyChanged(nameof(UpdateChecksTooltip));
            OnPropertyChanged(nameof(CheckUpdatesNowLabel));
            OnPropertyChanged(nameof(CheckUpdatesNowTooltip));
            // The license tooltip and nav label depend on language too.
            NotifyLicenseChanged();
            CatalogSection.NotifyLanguageChanged();
            ScheduleSection.NotifyLanguageChanged();
            DisplaySection.NotifyLanguageChanged();
            HelpSection.NotifyLanguageChanged();
            // The rebuild replaces items with new instances carrying new titles, so the
            // selected-item properties are raised again afterwards.
            RebuildSections();
            OnPropertyChanged(nameof(SelectedSectionItem));
            OnPropertyChanged(nameof(SelectedHelpSectionItem));
            // Of all the sections, only a visible display section gets its data refreshed on a
            // language change.
            if (IsDisplaySection)
            {
                OnRefreshDisplayTargets?.Invoke();
            }
        }

        private void RebuildSections()
        {
            var strings = _localization.Current;
            // NormalizeNavSection keeps all four known values, so the selection changes only when
            // the current value is outside them.
            var selectedPrimary = NormalizeNavSection(SelectedSection);

            // Fixed slots: catalog, schedule and display at indexes 0 to 2, plus one help item.
            // Items are replaced in place and any extras are trimmed below.
            SetSectionItem(Sections, 0, HubSection.Catalog, strings.SectionCatalog);
            SetSectionItem(Sections, 1, HubSection.Schedule, strings.SectionSchedule);
            SetSectionItem(Sections, 2, HubSection.Display, strings.SectionDisplay);
            SetSectionItem(HelpSections, 0, HubSection.Help, strings.ButtonHowToUse);

            while (Sections.Count > 3)
            {
                Sections.RemoveAt(Sections.Count - 1);
            }

            while (HelpSections.Count > 1)
            {
                HelpSections.RemoveAt(HelpSections.Count - 1);
            }

            // Going through the SelectedSection setter raises every dependent property and any
            // refresh callback. When the selection is unchanged, only the item properties are
            // raised.
            if (_selectedSection != selectedPrimary)
            {
                SelectedSection = selectedPrimary;
            }
            else
            {
                OnPropertyChanged(nameof(SelectedSectionItem));
                OnPropertyChanged(nameof(SelectedHelpSectionItem));
            }
        }

        private static void SetSectionItem(
            ObservableCollection<HubSectionItem> target,
            int index,
            HubSection section,
            string title)
        {
            var item = new HubSectionItem(section, title);
            // Replaces by index when the slot exists and appends otherwise. Called in index order,
            // this fills an empty list from 0 upward.
            if (index < target.Count)
            {
                target[index] = item;
            }
            else
            {
                target.Add(item);
            }
        }

        /// <summary>HelpSection is shown from the How to use button; other legacy values fall back to Catalog.</summary>
        private static HubSection NormalizeNavSection(HubSection section) =>
            section is HubSection.Catalog or HubSection.Schedule or HubSection.Display or HubSection.Help
                ? section
                : HubSection.Catalog;

        /// <summary>
        /// Like NormalizeNavSection, but Help also maps to Catalog, because the primary list has no
        /// Help item.
        /// </summary>
        private static HubSection NormalizePrimaryNavSection(HubSection section) =>
            section is HubSection.Catalog or HubSection.Schedule or HubSection.Display
                ? section
                : HubSection.Catalog;

        private void ExecuteClose()
        {
            OnRequestClose?.Invoke();
        }

        /// <summary>
        /// With no callback, an already completed task is returned.
        /// </summary>
        private Task ExecuteCheckUpdatesNowAsync() =>
            OnCheckUpdatesNowAsync?.Invoke() ?? Task.CompletedTask;

        public void Dispose()
        {
            // Removes the exact handler instance that the constructor added.
            if (_licenseManager != null && _licensePropertyChangedHandler != null)
            {
                _licenseManager.State.PropertyChanged -= _licensePropertyChangedHandler;
            }

            _localization.LanguageChanged -= OnLanguageChanged;
            CatalogSection.Dispose();
            ScheduleSection.Dispose();
            DisplaySection.Dispose();
        }
    }
}
