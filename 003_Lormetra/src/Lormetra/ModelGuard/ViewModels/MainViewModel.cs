/*
 * A WPF view model for a configuration hub window. It loads the shared configuration document
 * through ConfigurationService, works out from it whether the current user is an administrator and
 * whether editing is allowed, and exposes policies, presets, administrators, active clients and
 * log entries as observable collections for the view. Refresh is the central step: it reloads the
 * document, applies the connection snapshot, refills every collection and the navigation list,
 * then raises change notifications and re-evaluates command availability. The policy, preset and
 * administrator commands change the loaded document in place, save it with its version, log an
 * admin event on success, call Refresh, and only then set StatusMessage. A language-change handler
 * registered in the constructor and removed by Dispose re-raises every localized label.
 */
using Lormetra.Licensing.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using App.Updates;
using AccessPolicy;
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.ModelGuard.Core.Localization;
using Lormetra.ModelGuard.Core.Logging;
using EventLogEntry = Lormetra.ModelGuard.Core.Logging.EventLogEntry;
using Lormetra.ModelGuard.Core.Policies;
using Lormetra.Licensing;

namespace Lormetra.ModelGuard.ViewModels
{
    /// <summary>
    /// ObservableObject supplies SetProperty and OnPropertyChanged, which every property below
    /// relies on. IDisposable is implemented only to detach the language handler.
    /// </summary>
    public sealed class MainViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// The three status brushes are static, so every instance shares them. CreateFrozenBrush
        /// freezes each one, which WPF requires before a brush can be read from any thread, and
        /// which also makes it read-only.
        /// </summary>
        private static readonly Brush ConnectedStatusBrush = CreateFrozenBrush("#FF2E7D32");
        private static readonly Brush CachedStatusBrush = CreateFrozenBrush("#FFC9A227");
        private static readonly Brush ProblemStatusBrush = CreateFrozenBrush("#FFC62828");
        private readonly ConfigurationService _configurationService;
        private readonly ConnectionService _connectionService;
        private readonly IAuthorizationService _authorizationService;
        /// <summary>
        /// Receives the connection snapshot through Apply, both in Refresh and after a path change
        /// in UpdateConnectionPath.
        /// </summary>
        private readonly ConfigurationApplier _connectionStateManager;
        private readonly IEventLog _eventLogService;
        private readonly ClientStateReader _terminalService;
        private readonly AccountSearcher _activeDirectoryUserService;
        private readonly ILocalizationService _localization;
        /// <summary>
        /// One list instance is handed to every PolicyEditorItem. OnLanguageChanged relabels it in
        /// place through PolicyContext.ApplyDisplayNames, and the field is assigned only in the
        /// constructor.
        /// </summary>
        private IReadOnlyList<PolicyModeOption> _policyModeOptions;
        private readonly LicenseManager _licenseManager;
        private readonly UiPreferencesStore _uiPreferencesStore;
        /// <summary>
        /// Backing field for UpdateChecksEnabled. The constructor seeds it from the preferences
        /// store, so the toggle starts with the saved value.
        /// </summary>
        private bool _updateChecksEnabled;

        /// <summary>
        /// Section values are fixed English keys compared ordinally, not display text.
        /// GetSectionDisplayName turns a key into its localized label, so changing the language
        /// never changes the stored key.
        /// </summary>
        private string _selectedSection = "Overview";
        private string _statusMessage = string.Empty;
        private string _newAdministrator = string.Empty;
        private string? _selectedAdResult;
        private string _selectedAdministrator = string.Empty;
        private string _newConfigurationPath = string.Empty;
        private string _adminSearchPrefix = string.Empty;
        private string _logSearchText = string.Empty;
        private PolicyPreset? _selectedPolicyPreset;
        /// <summary>
        /// Remembers the chosen preset by name across reloads, because ReloadPolicyPresets fills
        /// PolicyPresets with new objects each time and can only reselect by matching the name.
        /// </summary>
        private string? _preferredPresetName;

        /// <summary>
        /// The private-set properties assigned in Refresh raise no notification when written;
        /// NotifyUiStateChanged announces them in one batch. ConnectionStateText holds the raw enum
        /// name used by diagnostics, while Display and Hint hold localized text.
        /// </summary>
        public string ConnectionStateText { get; private set; } = string.Empty;
        public string ConnectionStateDisplay { get; private set; } = string.Empty;
        public string ConnectionStateHint { get; private set; } = string.Empty;

        public string AdministratorDisplay { get; private set; } = string.Empty;
        public string LocalCacheDisplay { get; private set; } = string.Empty;

        public string ConfigurationRootPath { get; private set; } = string.Empty;
        public string ConfigurationPath { get; private set; } = string.Empty;
        public string CurrentUserName { get; private set; } = string.Empty;
        public string PluginVersion { get; private set; } = string.Empty;
        public string RevitVersion { get; private set; } = string.Empty;
        public string ConfigurationId { get; private set; } = string.Empty;
        public string LastUpdatedUtc { get; private set; } = string.Empty;

        /// <summary>
        /// Each collection is created once in the constructor and afterwards only cleared and
        /// refilled in place, so bindings keep the same instance for the lifetime of the view
        /// model.
        /// </summary>
        public ObservableCollection<PolicyEditorItem> Policies { get; }
        public ObservableCollection<PolicyPreset> PolicyPresets { get; }
        public ObservableCollection<string> Administrators { get; }
        public ObservableCollection<ClientStateDocument> TerminalClients { get; }
        public ObservableCollection<EventLogEntry> LogEntries { get; }
        public ObservableCollection<string> AdSearchResults { get; }
        public ObservableCollection<HubNavItem> NavigationSections { get; }

        /// <summary>
        /// These flags are computed from collection counts and do not notify on their own, so every
        /// method that refills a collection raises the matching Has… property itself.
        /// </summary>
        public bool HasAdSearchResults => AdSearchResults.Count > 0;

        public bool HasPolicies => Policies.Count > 0;

        public bool HasTerminalClients => TerminalClients.Count > 0;

        public bool HasLogEntries => LogEntries.Count > 0;

        /// <summary>
        /// CanEditConfiguration is true only in the Connected state, so this flag is true for an
        /// administrator whenever the configuration is cached, in SafeMode or otherwise not
        /// connected.
        /// </summary>
        public bool ShowConfigurationEditLocked => IsAdministrator && !CanEditConfiguration;

        /// <summary>
        /// Reads the service state live on each get, but the view re-reads it only when
        /// NotifyUiStateChanged raises it.
        /// </summary>
        public bool ShowConnectionWarning =>
            _configurationService.State is
                ConnectionState.CachedConfiguration or ConnectionState.SafeMode;

        public bool IsRussianSelected
        {
            // The getter returns _localization.IsReady(), the same test the license texts further
            // down use to choose their Russian strings.
            get => _localization.IsReady();
            set
            {
                // The setter passes the choice to Apply only on a real change and raises no change
                // itself. OnLanguageChanged raises IsRussianSelected when the localization handler
                // runs.
                if (value == IsRussianSelected)
                    return;
                _localization.Apply(value
                    ? UiLanguage.Russian
                    : UiLanguage.English, true);
            }
        }

        public string SelectedSection
        {
            get => _selectedSection;
            set
            {
                // SetProperty returns true only when the key actually changes, and only then is
                // the derived display name announced.
                if (SetProperty(ref _selectedSection, value))
                    OnPropertyChanged(nameof(SelectedSectionDisplay));
            }
        }

        public string SelectedSectionDisplay => GetSectionDisplayName(SelectedSection);

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        public string NewAdministrator
        {
            get => _newAdministrator;
            set => SetProperty(ref _newAdministrator, value);
        }

        public string SelectedAdministrator
        {
            get => _selectedAdministrator;
            // A null from the binding is stored as an empty string, which keeps the whitespace
            // test and the fallback to NewAdministrator in RemoveAdministrator working.
            set => SetProperty(ref _selectedAdministrator, value ?? string.Empty);
        }

        public string? SelectedAdResult
        {
            get => _selectedAdResult;
            set
            {
                // Picking a search result copies it into the manual-entry box for
                // AddAdministrator. Setting null, as Refresh and SearchAdUsers do when they clear
                // results, leaves NewAdministrator as it was.
                if (!SetProperty(ref _selectedAdResult, value))
                    return;
                if (!string.IsNullOrWhiteSpace(value))
                    NewAdministrator = value;
            }
        }

        public string NewConfigurationPath
        {
            get => _newConfigurationPath;
            set => SetProperty(ref _newConfigurationPath, value);
        }

        public string AdminSearchPrefix
        {
            get => _adminSearchPrefix;
            set => SetProperty(ref _adminSearchPrefix, value);
        }

        public string LogSearchText
        {
            get => _logSearchText;
            set
            {
                // Every change to the search text re-reads up to 1000 recent entries through
                // ApplyLogFilter and replaces LogEntries, so filtering follows each keystroke.
                if (SetProperty(ref _logSearchText, value))
                    ApplyLogFilter();
            }
        }

        public PolicyPreset? SelectedPolicyPreset
        {
            get => _selectedPolicyPreset;
            set
            {
                if (!SetProperty(ref _selectedPolicyPreset, value))
                    return;
                // The name is stored so the next ReloadPolicyPresets can reselect this preset. The
                // two preset commands are re-evaluated because their can-execute test checks that
                // a preset is selected.
                _preferredPresetName = value?.Name;
                ApplyPolicyPresetCommand.NotifyCanExecuteChanged();
                DeletePolicyPresetCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// IsAdministrator and CanEditConfiguration are assigned only in Refresh, and the
        /// can-execute lambdas of the editing commands read them.
        /// </summary>
        public bool IsAdministrator { get; private set; }
        public bool CanEditConfiguration { get; private set; }
        public int ConfigurationVersion { get; private set; }
        public bool HasLocalCache { get; private set; }

        /// <summary>
        /// Formatted with PluginVersion, so the title changes after Refresh sets that value or
        /// after a language change; NotifyUiStateChanged and OnLanguageChanged both raise it.
        /// </summary>
        public string WindowTitle => _localization.FormatText("App_WindowTitleFormat", PluginVersion);

        /// <summary>
        /// Each label calls T on every read and has no backing field. The view re-reads a label
        /// only when NotifyLocalizedLabelsChanged raises its name, so a new label must also be
        /// added to that list.
        /// </summary>
        public string BrandName => T("App_BrandName");
        public string HowToUseNavLabel => T("Nav_HowToUse");
        public string LabelRefresh => T("Button_Refresh");
        public string LabelCopyDiagnostics => T("Button_CopyDiagnostics");
        public string LabelSavePolicies => T("Button_SavePolicies");
        public string LabelApplyPreset => T("Button_ApplyPreset");
        public string LabelSavePresetAs => T("Button_SavePresetAs");
        public string LabelDeletePreset => T("Button_DeletePreset");
        public string LabelSearchAd => T("Button_SearchAd");
        public string LabelAdd => T("Button_Add");
        public string LabelRemoveSelected => T("Button_RemoveSelected");
        public string LabelBrowse => T("Button_Browse");
        public string LabelUpdateConnection => T("Button_UpdateConnection");
        public string OverviewSectionStatus => T("Overview_SectionStatus");
        public string OverviewSectionConfiguration => T("Overview_SectionConfiguration");
        public string OverviewSectionSession => T("Overview_SectionSession");
        public string OverviewLabelConnection => T("Overview_LabelConnection");
        public string OverviewLabelRootPath => T("Overview_LabelRootPath");
        public string OverviewLabelSettingsPath => T("Overview_LabelSettingsPath");
        public string OverviewLabelConfigurationId => T("Overview_LabelConfigurationId");
        public string OverviewLabelVersion => T("Overview_LabelVersion");
        public string OverviewLabelLastUpdateUtc => T("Overview_LabelLastUpdateUtc");
        public string OverviewLabelUser => T("Overview_LabelUser");
        public string OverviewLabelAdministrator => T("Overview_LabelAdministrator");
        public string OverviewLabelPlugin => T("Overview_LabelPlugin");
        public string OverviewLabelRevit => T("Overview_LabelRevit");
        public string OverviewLabelLocalCache => T("Overview_LabelLocalCache");
        /// <summary>
        /// Connected and CachedConfiguration each get their own brush; any other state, including
        /// SafeMode and NotConfigured, falls through to the problem brush.
        /// </summary>
        public Brush OverviewConnectionStatusBrush => _configurationService.State switch
        {
            ConnectionState.Connected => ConnectedStatusBrush,
            ConnectionState.CachedConfiguration => CachedStatusBrush,
            _ => ProblemStatusBrush
        };
        public string RulesIntro => T("Rules_Intro");
        public string PoliciesEmpty => T("Policies_Empty");
        public string PoliciesEditLocked => T("Policies_EditLocked");
        public string PoliciesPresetLabel => T("Policies_PresetLabel");
        public string PoliciesModeLabel => T("Policies_ModeLabel");
        public string PoliciesNotificationMessageLabel => T("Policies_NotificationMessage");
        public string PoliciesUseCustomNotificationLabel => T("Policies_UseCustomNotification");
        public string PoliciesRequireJustificationLabel => T("Policies_RequireJustification");
        public string PoliciesMinJustificationLengthLabel => T("Policies_MinJustificationLength");
        public string PoliciesApprovedPathsLabel => T("Policies_ApprovedPathsLabel");
        public string PoliciesApprovedPathsHint => T("Policies_ApprovedPathsHint");
        public string PoliciesAddApprovedPathLabel => T("Policies_AddApprovedPath");
        public string PoliciesRemoveApprovedPathLabel => T("Policies_RemoveApprovedPath");
        public string AdminSectionTitle => T("Admin_SectionTitle");
        public string AdminSearchAdLabel => T("Admin_SearchAdLabel");
        public string AdminSearchAdTooltip => T("Admin_SearchAdTooltip");
        public string AdminManualEntryLabel => T("Admin_ManualEntryLabel");
        public string AdminManualEntryTooltip => T("Admin_ManualEntryTooltip");
        public string TerminalEmpty => T("Terminal_Empty");
        public string TerminalColUser => T("Terminal_Col_User");
        public string TerminalColMachine => T("Terminal_Col_Machine");
        public string TerminalColRevit => T("Terminal_Col_Revit");
        public string TerminalColPlugin => T("Terminal_Col_Plugin");
        public string TerminalColLastActivity => T("Terminal_Col_LastActivityUtc");
        public string TerminalColConnectionState => T("Terminal_Col_ConnectionState");
        public string LogSearchTooltip => T("Log_SearchTooltip");
        public string LogEmpty => T("Log_Empty");
        public string LogColTimestamp => T("Log_Col_TimestampUtc");
        public string LogColUser => T("Log_Col_User");
        public string LogColMachine => T("Log_Col_Machine");
        public string LogColPolicy => T("Log_Col_Policy");
        public string LogColMode => T("Log_Col_Mode");
        public string LogColResult => T("Log_Col_Result");
        public string LogColJustification => T("Log_Col_Justification");
        public string LogColDetails => T("Log_Col_Details");
        public string ConnectionIntro => T("Connection_Intro");
        public string ConnectionCurrentPathLabel => T("Connection_CurrentPathLabel");
        public string HelpUserWhatTitle => T("Help_User_WhatTitle");
        public string HelpUserWhatBody => T("Help_User_WhatBody");
        public string HelpUserOpenTitle => T("Help_User_OpenTitle");
        public string HelpUserOpenBody => T("Help_User_OpenBody");
        public string HelpUserOverviewTitle => T("Help_User_OverviewTitle");
        public string HelpUserOverviewBody => T("Help_User_OverviewBody");
        public string HelpUserRulesTitle => T("Help_User_RulesTitle");
        public string HelpUserRulesIntro => T("Help_User_RulesIntro");
        public string HelpUserModeDisabled => T("Help_User_ModeDisabled");
        public string HelpUserModeJustify => T("Help_User_ModeJustify");
        public string HelpUserModeStrictBlock => T("Help_User_ModeStrictBlock");
        public string HelpUserWhenTriggersTitle => T("Help_User_WhenTriggersTitle");
        public string HelpUserWhenTriggersBody => T("Help_User_WhenTriggersBody");
        public string HelpUserSomethingWrongTitle => T("Help_User_SomethingWrongTitle");
        public string HelpUserSomethingWrongBody => T("Help_User_SomethingWrongBody");
        public string HelpAdminRoleTitle => T("Help_Admin_RoleTitle");
        public string HelpAdminRoleBody => T("Help_Admin_RoleBody");
        public string HelpAdminFirstSetupTitle => T("Help_Admin_FirstSetupTitle");
        public string HelpAdminFirstSetupIntro => T("Help_Admin_FirstSetupIntro");
        public string HelpAdminCreateNew => T("Help_Admin_CreateNew");
        public string HelpAdminConnectExisting => T("Help_Admin_ConnectExisting");
        public string HelpAdminChangeConfigTitle => T("Help_Admin_ChangeConfigTitle");
        public string HelpAdminChangeConfigBody => T("Help_Admin_ChangeConfigBody");
        public string HelpAdminPoliciesTitle => T("Help_Admin_PoliciesTitle");
        public string HelpAdminPoliciesBody => T("Help_Admin_PoliciesBody");
        public string HelpAdminAdminsTitle => T("Help_Admin_AdminsTitle");
        public string HelpAdminAdminsBody => T("Help_Admin_AdminsBody");
        public string HelpAdminTerminalTitle => T("Help_Admin_TerminalTitle");
        public string HelpAdminTerminalBody => T("Help_Admin_TerminalBody");
        public string HelpAdminLogTitle => T("Help_Admin_LogTitle");
        public string HelpAdminLogBody => T("Help_Admin_LogBody");
        public string HelpAdminOverviewTitle => T("Help_Admin_OverviewTitle");
        public string HelpAdminOverviewBody => T("Help_Admin_OverviewBody");
        public string HelpAdminOfflineTitle => T("Help_Admin_OfflineTitle");
        public string HelpAdminOfflineBody => T("Help_Admin_OfflineBody");
        public string HelpAdminNetworkFoldersTitle => T("Help_Admin_NetworkFoldersTitle");
        public string HelpAdminNetworkFoldersBody => T("Help_Admin_NetworkFoldersBody");

        /// <summary>
        /// The commands are created in the constructor. Their can-execute tests depend on values
        /// that Refresh changes, so Refresh calls NotifyCanExecuteChanged on the editing commands
        /// after every reload.
        /// </summary>
        public RelayCommand RefreshCommand { get; }
        public RelayCommand OpenLicenseCommand { get; }
        public RelayCommand SavePoliciesCommand { get; }
        public RelayCommand ApplyPolicyPresetCommand { get; }
        public RelayCommand SavePolicyPresetAsCommand { get; }
        public RelayCommand DeletePolicyPresetCommand { get; }
        public RelayCommand AddAdministratorCommand { get; }
        public RelayCommand RemoveAdministratorCommand { get; }
        public RelayCommand UpdateConnectionPathCommand { get; }
        public RelayCommand SearchAdUsersCommand { get; }
        public RelayCommand CopyDiagnosticsCommand { get; }
        public RelayCommand BrowseConfigurationPathCommand { get; }

        /// <summary>
        /// Detaches the handler that the constructor attached through AddStateChanged, so language
        /// changes no longer reach this instance.
        /// </summary>
        public void Dispose() => _localization.RemoveStateChanged(OnLanguageChanged);

        /// <summary>
        /// Runs on each language change. It relabels the data first, then raises notifications, so
        /// bindings read the new texts when they refresh.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            // Relabels the shared mode option list in place before each policy item is asked to
            // refresh its localized text.
            PolicyContext.ApplyDisplayNames(_policyModeOptions);
            foreach (var policy in Policies)
                policy.RefreshLocalized();

            // Rebuilds navigation items with new labels but the same keys, so SelectedSection,
            // which stores a key, stays valid.
            RebuildNavigationLabels();
            // Recomputes the stored connection texts before NotifyLocalizedLabelsChanged raises
            // ConnectionStateDisplay and ConnectionStateHint; in the other order the view would
            // read the old language.
            RefreshLocalizedStateTexts();
            NotifyLocalizedLabelsChanged();
            NotifyLicenseChanged();
            OnPropertyChanged(nameof(UpdateChecksLabel));
            OnPropertyChanged(nameof(UpdateChecksTooltip));
            OnPropertyChanged(nameof(CheckUpdatesNowLabel));
            OnPropertyChanged(nameof(CheckUpdatesNowTooltip));
            OnPropertyChanged(nameof(IsRussianSelected));
            OnPropertyChanged(nameof(SelectedSectionDisplay));
            OnPropertyChanged(nameof(WindowTitle));
            // The connection status button is a separate service that keeps its own texts, so it
            // is told to refresh explicitly.
            Host.GetService<ConnectionStatusButton>().Refresh();
        }

        /// <summary>
        /// Dependencies are stored before anything else because Refresh at the end reads almost all
        /// of them. Construction therefore already loads the configuration, checks cache files and
        /// reads the log.
        /// </summary>
        public MainViewModel(
            ConfigurationService configurationService,
            ConnectionService connectionService,
            IAuthorizationService authorizationService,
            ConfigurationApplier connectionStateManager,
            IEventLog eventLogService,
            ClientStateReader terminalService,
            AccountSearcher activeDirectoryUserService,
            ILocalizationService localization,
            LicenseManager licenseManager,
            UiPreferencesStore? uiPreferencesStore = null)
        {
            _configurationService = configurationService;
            _connectionService = connectionService;
            _authorizationService = authorizationService;
            _connectionStateManager = connectionStateManager;
            _eventLogService = eventLogService;
            _terminalService = terminalService;
            _activeDirectoryUserService = activeDirectoryUserService;
            _localization = localization;
            _licenseManager = licenseManager;
            // With no preferences store given, a UiPreferencesStore built with a null argument is
            // used instead.
            _uiPreferencesStore = uiPreferencesStore ?? new UiPreferencesStore(null);
            _updateChecksEnabled = _uiPreferencesStore.LoadUpdateChecksEnabled();
            // Mode options are read once here and then shared by every PolicyEditorItem the view
            // model creates.
            _policyModeOptions = PolicyContext.GetModeOptions();
            Policies = new ObservableCollection<PolicyEditorItem>();
            PolicyPresets = new ObservableCollection<PolicyPreset>();
            Administrators = new ObservableCollection<string>();
            TerminalClients = new ObservableCollection<ClientStateDocument>();
            LogEntries = new ObservableCollection<EventLogEntry>();
            AdSearchResults = new ObservableCollection<string>();
            NavigationSections = new ObservableCollection<HubNavItem>();

            RefreshCommand = new RelayCommand(Refresh);
            OpenLicenseCommand = new RelayCommand(OpenLicense);
            // RelayCommand takes a synchronous action, so the task from CheckUpdatesNowAsync is
            // discarded and the command returns before the check has finished.
            CheckUpdatesNowCommand = new RelayCommand(() => _ = CheckUpdatesNowAsync());
            // Saving policies needs both administrator rights and the Connected state. Preset
            // saving additionally needs at least one policy in the editor.
            SavePoliciesCommand = new RelayCommand(SavePolicies, () => IsAdministrator && CanEditConfiguration);
            ApplyPolicyPresetCommand = new RelayCommand(ApplyPolicyPreset, CanApplyOrDeletePreset);
            SavePolicyPresetAsCommand = new RelayCommand(SavePolicyPresetAs, () => IsAdministrator && CanEditConfiguration && HasPolicies);
            DeletePolicyPresetCommand = new RelayCommand(DeletePolicyPreset, CanApplyOrDeletePreset);
            AddAdministratorCommand = new RelayCommand(AddAdministrator, () => IsAdministrator && CanEditConfiguration);
            RemoveAdministratorCommand = new RelayCommand(RemoveAdministrator, () => IsAdministrator && CanEditConfiguration);
            // Changing the connection path needs administrator rights but not the Connected state,
            // so an administrator can still point the hub at another file while cached or in
            // SafeMode.
            UpdateConnectionPathCommand = new RelayCommand(UpdateConnectionPath, () => IsAdministrator);
            // Search, diagnostics and browse have no can-execute test and are always enabled.
            SearchAdUsersCommand = new RelayCommand(SearchAdUsers);
            CopyDiagnosticsCommand = new RelayCommand(CopyDiagnostics);
            BrowseConfigurationPathCommand = new RelayCommand(BrowseConfigurationPath);

            _localization.AddStateChanged(OnLanguageChanged);
            // Refresh must come last: it fills the collections and calls NotifyCanExecuteChanged
            // on the commands, and both are created only in the lines above.
            Refresh();
        }

        /// <summary>
        /// Reloads everything from the configuration service and rebuilds all state the view shows.
        /// The editing commands call it after saving, so any editor content not written to the
        /// document is replaced by the saved document here.
        /// </summary>
        private void Refresh()
        {
            // Load's result is wrapped in a snapshot and applied first, so Current and State read
            // below already reflect this load.
            var state = ConnectionSnapshot.From(_configurationService.Load());
            _connectionStateManager.Apply(state);

            var document = _configurationService.Current;
            // Without a loaded document the user is never treated as an administrator, whatever
            // the authorization service would say.
            IsAdministrator = document is not null && _authorizationService.IsAdministrator(document.Administrators);
            CanEditConfiguration = _configurationService.State == ConnectionState.Connected;
            ConnectionStateText = _configurationService.State.ToString();
            // RefreshLocalizedStateTexts also fills LocalCacheDisplay, but at this point
            // HasLocalCache still holds the previous value; the two display lines after the cache
            // check recompute both texts from the new values.
            RefreshLocalizedStateTexts();

            ConfigurationRootPath = _configurationService.ConfigurationRootPath ?? string.Empty;
            ConfigurationPath = _configurationService.ConfigurationPath ?? string.Empty;
            CurrentUserName = _authorizationService.CurrentUserName;
            PluginVersion = AddInApplication.GetPluginVersion();
            RevitVersion = Host.RevitVersion;
            ConfigurationId = document?.ConfigurationId ?? string.Empty;
            ConfigurationVersion = document?.Version ?? 0;
            // The "u" format gives a sortable universal date-time ending in Z. No document gives
            // an empty string.
            LastUpdatedUtc = document?.UpdatedAtUtc.ToString("u") ?? string.Empty;
            // The local cache counts as present when either the current or the legacy cached
            // settings file exists.
            HasLocalCache = File.Exists(PathConstants.CachedSettingsFilePath)
                            || File.Exists(PathConstants.LegacyCachedSettingsFilePath);
            AdministratorDisplay = IsAdministrator ? T("Common_Yes") : T("Common_No");
            LocalCacheDisplay = HasLocalCache ? T("Common_Yes") : T("Common_No");
            // The path box is reset to the active path on every Refresh, so an unsaved path typed
            // into it is lost by any command that refreshes.
            NewConfigurationPath = ConfigurationPath;
            // Navigation is rebuilt only after IsAdministrator and the state are known, because
            // RebuildNavigation reads both.
            RebuildNavigation();

            // If the current section is no longer offered, for example Policies after the state
            // turns SafeMode or after administrator rights are lost, the view falls back to
            // Overview. "How to use" is exempt because it never appears in NavigationSections.
            if (!NavigationContains(SelectedSection)
                && !string.Equals(SelectedSection, "How to use", StringComparison.Ordinal))
            {
                SelectedSection = "Overview";
            }

            // Policies are shown in Id order, each wrapped with the shared mode option list;
            // RestorePolicyEditor uses the same order.
            Policies.Clear();
            if (document is not null)
                foreach (var policy in document.Policies.OrderBy(p => p.Id))
                    Policies.Add(new PolicyEditorItem(policy, _policyModeOptions));

            ReloadPolicyPresets(document);

            Administrators.Clear();
            if (document is not null)
                foreach (var administrator in document.Administrators.OrderBy(a => a))
                    Administrators.Add(administrator);

            // Search results and both selections are cleared so no stale account from before the
            // reload stays selected.
            AdSearchResults.Clear();
            SelectedAdResult = null;
            SelectedAdministrator = string.Empty;
            OnPropertyChanged(nameof(HasAdSearchResults));
            // ApplyLogFilter sets StatusMessage to its own count or empty text; the lines below
            // may overwrite that.
            ReloadTerminal();
            ApplyLogFilter();

            // Status order of preference: the snapshot's status text, localized when it is a
            // ConfigErr_ key; otherwise "Ready" unless the Log section is open. For example, with
            // SelectedSection "Log" and no snapshot text, the log count message from
            // ApplyLogFilter stays visible.
            if (state.StatusText is not null)
                StatusMessage = LocalizeMaybe(state.StatusText) ?? state.StatusText;
            else if (!string.Equals(SelectedSection, "Log", StringComparison.Ordinal))
                StatusMessage = T("Status_Ready");

            // Notifications are raised only after every value has been assigned, so the view never
            // reads a half-updated mix.
            NotifyUiStateChanged();
            NotifyLocalizedLabelsChanged();
            // Availability of the editing commands depends on IsAdministrator,
            // CanEditConfiguration and HasPolicies, all of which may have just changed.
            SavePoliciesCommand.NotifyCanExecuteChanged();
            ApplyPolicyPresetCommand.NotifyCanExecuteChanged();
            SavePolicyPresetAsCommand.NotifyCanExecuteChanged();
            DeletePolicyPresetCommand.NotifyCanExecuteChanged();
            AddAdministratorCommand.NotifyCanExecuteChanged();
            RemoveAdministratorCommand.NotifyCanExecuteChanged();
            UpdateConnectionPathCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Presets with blank names are skipped, and the rest are sorted by name ignoring case
        /// under the current culture. The selection is restored from _preferredPresetName with an
        /// ordinal, case-insensitive match; for example, a stored "Strict" reselects a preset named
        /// "strict".
        /// </summary>
        private void ReloadPolicyPresets(ConfigurationDocument? document)
        {
            PolicyPresets.Clear();
            if (document?.PolicyPresets is not null)
            {
                foreach (var preset in document.PolicyPresets
                             .Where(p => !string.IsNullOrWhiteSpace(p.Name))
                             .OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase))
                {
                    PolicyPresets.Add(preset);
                }
            }

            PolicyPreset? selected = null;
            if (!string.IsNullOrWhiteSpace(_preferredPresetName))
            {
                selected = PolicyPresets.FirstOrDefault(p =>
                    string.Equals(p.Name, _preferredPresetName, StringComparison.OrdinalIgnoreCase));
            }

            // The backing field is written directly so the SelectedPolicyPreset setter does not
            // run. Otherwise a failed match would overwrite _preferredPresetName with null, and
            // the preset would not be reselected if it reappears later.
            _selectedPolicyPreset = selected;
            OnPropertyChanged(nameof(SelectedPolicyPreset));
        }

        /// <summary>
        /// Overview always comes first. Administrators get Policies, Administrators, Terminal and
        /// Log unless the state is SafeMode, and Connection in every state. Other users get only
        /// Rules, and only when RulesAccess allows it for the current state and document presence.
        /// </summary>
        private void RebuildNavigation()
        {
            NavigationSections.Clear();

            NavigationSections.Add(Nav("Overview", "Nav_Overview"));

            var safeMode = _configurationService.State == ConnectionState.SafeMode;
            var document = _configurationService.Current;

            if (IsAdministrator)
            {
                if (!safeMode)
                {
                    NavigationSections.Add(Nav("Policies", "Nav_Policies"));
                    NavigationSections.Add(Nav("Administrators", "Nav_Administrators"));
                    NavigationSections.Add(Nav("Terminal", "Nav_Terminal"));
                    NavigationSections.Add(Nav("Log", "Nav_Log"));
                }

                NavigationSections.Add(Nav("Connection", "Nav_Connection"));
            }
            else if (Core.AgentRead.RulesAccess.IsAvailable(
                         _configurationService.State,
                         document is not null))
            {
                // Overview is the only entry at this point, so inserting at index 1 places Rules
                // directly after it.
                NavigationSections.Insert(1, Nav("Rules", "Nav_Rules"));
            }
        }

        /// <summary>
        /// Keeps the existing keys and their order and creates new items with labels in the current
        /// language; the collection is refilled instead of edited so each item gets its new label.
        /// </summary>
        private void RebuildNavigationLabels()
        {
            var keys = NavigationSections.Select(s => s.Key).ToList();
            NavigationSections.Clear();
            foreach (var key in keys)
                NavigationSections.Add(new HubNavItem(key, GetSectionDisplayName(key)));
        }

        /// <summary>
        /// Builds a navigation entry from a section key and the localization key of its label.
        /// </summary>
        private HubNavItem Nav(string key, string labelKey)
            => new(key, T(labelKey));

        /// <summary>
        /// Ordinal comparison, matching how section keys are compared elsewhere.
        /// </summary>
        private bool NavigationContains(string key)
            => NavigationSections.Any(s => string.Equals(s.Key, key, StringComparison.Ordinal));

        /// <summary>
        /// An unknown key is shown as the key itself rather than causing an error.
        /// </summary>
        private string GetSectionDisplayName(string key) => key switch
        {
            "Overview" => T("Nav_Overview"),
            "Rules" => T("Nav_Rules"),
            "Policies" => T("Nav_Policies"),
            "Administrators" => T("Nav_Administrators"),
            "Terminal" => T("Nav_Terminal"),
            "Log" => T("Nav_Log"),
            "Connection" => T("Nav_Connection"),
            "How to use" => T("Nav_HowToUse"),
            _ => key
        };

        /// <summary>
        /// Recomputes the stored texts that depend on the language. Both Refresh and
        /// OnLanguageChanged call it before raising notifications.
        /// </summary>
        private void RefreshLocalizedStateTexts()
        {
            var state = _configurationService.State;
            ConnectionStateDisplay = GetConnectionStateDisplay(state);
            ConnectionStateHint = GetConnectionStateHint(state);
            AdministratorDisplay = IsAdministrator ? T("Common_Yes") : T("Common_No");
            LocalCacheDisplay = HasLocalCache ? T("Common_Yes") : T("Common_No");
        }

        /// <summary>
        /// Announces every private-set property that Refresh assigns, along with the computed flags
        /// derived from them; it must run after those assignments.
        /// </summary>
        private void NotifyUiStateChanged()
        {
            OnPropertyChanged(nameof(IsAdministrator));
            OnPropertyChanged(nameof(CanEditConfiguration));
            OnPropertyChanged(nameof(ShowConfigurationEditLocked));
            OnPropertyChanged(nameof(ShowConnectionWarning));
            OnPropertyChanged(nameof(ConnectionStateText));
            OnPropertyChanged(nameof(ConnectionStateDisplay));
            OnPropertyChanged(nameof(ConnectionStateHint));
            OnPropertyChanged(nameof(OverviewConnectionStatusBrush));
            OnPropertyChanged(nameof(AdministratorDisplay));
            OnPropertyChanged(nameof(LocalCacheDisplay));
            OnPropertyChanged(nameof(ConfigurationRootPath));
            OnPropertyChanged(nameof(ConfigurationPath));
            OnPropertyChanged(nameof(CurrentUserName));
            OnPropertyChanged(nameof(PluginVersion));
            OnPropertyChanged(nameof(RevitVersion));
            OnPropertyChanged(nameof(ConfigurationId));
            OnPropertyChanged(nameof(ConfigurationVersion));
            OnPropertyChanged(nameof(LastUpdatedUtc));
            OnPropertyChanged(nameof(HasLocalCache));
            OnPropertyChanged(nameof(HasPolicies));
            OnPropertyChanged(nameof(HasTerminalClients));
            OnPropertyChanged(nameof(HasLogEntries));
            OnPropertyChanged(nameof(SelectedSection));
            OnPropertyChanged(nameof(SelectedSectionDisplay));
            OnPropertyChanged(nameof(WindowTitle));
        }

        /// <summary>
        /// Raises each label property by name so bindings re-read the T lookup. The two connection
        /// texts at the end are stored values, which RefreshLocalizedStateTexts must have updated
        /// beforehand.
        /// </summary>
        private void NotifyLocalizedLabelsChanged()
        {
            foreach (var name in new[]
                     {
                         nameof(BrandName),
                         nameof(HowToUseNavLabel),
                         nameof(LabelRefresh),
                         nameof(LabelCopyDiagnostics),
                         nameof(LabelSavePolicies),
                         nameof(LabelApplyPreset),
                         nameof(LabelSavePresetAs),
                         nameof(LabelDeletePreset),
                         nameof(LabelSearchAd),
                         nameof(LabelAdd),
                         nameof(LabelRemoveSelected),
                         nameof(LabelBrowse),
                         nameof(LabelUpdateConnection),
                         nameof(OverviewSectionStatus),
                         nameof(OverviewSectionConfiguration),
                         nameof(OverviewSectionSession),
                         nameof(OverviewLabelConnection),
                         nameof(OverviewLabelRootPath),
                         nameof(OverviewLabelSettingsPath),
                         nameof(OverviewLabelConfigurationId),
                         nameof(OverviewLabelVersion),
                         nameof(OverviewLabelLastUpdateUtc),
                         nameof(OverviewLabelUser),
                         nameof(OverviewLabelAdministrator),
                         nameof(OverviewLabelPlugin),
                         nameof(OverviewLabelRevit),
                         nameof(OverviewLabelLocalCache),
                         nameof(RulesIntro),
                         nameof(PoliciesEmpty),
                         nameof(PoliciesEditLocked),
                         nameof(PoliciesPresetLabel),
                         nameof(PoliciesModeLabel),
                         nameof(PoliciesNotificationMessageLabel),
                         nameof(PoliciesUseCustomNotificationLabel),
                         nameof(PoliciesRequireJustificationLabel),
                         nameof(PoliciesMinJustificationLengthLabel),
                         nameof(PoliciesApprovedPathsLabel),
                         nameof(PoliciesApprovedPathsHint),
                         nameof(PoliciesAddApprovedPathLabel),
                         nameof(PoliciesRemoveApprovedPathLabel),
                         nameof(AdminSectionTitle),
                         nameof(AdminSearchAdLabel),
                         nameof(AdminSearchAdTooltip),
                         nameof(AdminManualEntryLabel),
                         nameof(AdminManualEntryTooltip),
                         nameof(TerminalEmpty),
                         nameof(TerminalColUser),
                         nameof(TerminalColMachine),
                         nameof(TerminalColRevit),
                         nameof(TerminalColPlugin),
                         nameof(TerminalColLastActivity),
                         nameof(TerminalColConnectionState),
                         nameof(LogSearchTooltip),
                         nameof(LogEmpty),
                         nameof(LogColTimestamp),
                         nameof(LogColUser),
                         nameof(LogColMachine),
                         nameof(LogColPolicy),
                         nameof(LogColMode),
                         nameof(LogColResult),
                         nameof(LogColJustification),
                         nameof(LogColDetails),
                         nameof(ConnectionIntro),
                         nameof(ConnectionCurrentPathLabel),
                         nameof(HelpUserWhatTitle),
                         nameof(HelpUserWhatBody),
                         nameof(HelpUserOpenTitle),
                         nameof(HelpUserOpenBody),
                         nameof(HelpUserOverviewTitle),
                         nameof(HelpUserOverviewBody),
                         nameof(HelpUserRulesTitle),
                         nameof(HelpUserRulesIntro),
                         nameof(HelpUserModeDisabled),
                         nameof(HelpUserModeJustify),
                         nameof(HelpUserModeStrictBlock),
                         nameof(HelpUserWhenTriggersTitle),
                         nameof(HelpUserWhenTriggersBody),
                         nameof(HelpUserSomethingWrongTitle),
                         nameof(HelpUserSomethingWrongBody),
                         nameof(HelpAdminRoleTitle),
                         nameof(HelpAdminRoleBody),
                         nameof(HelpAdminFirstSetupTitle),
                         nameof(HelpAdminFirstSetupIntro),
                         nameof(HelpAdminCreateNew),
                         nameof(HelpAdminConnectExisting),
                         nameof(HelpAdminChangeConfigTitle),
                         nameof(HelpAdminChangeConfigBody),
                         nameof(HelpAdminPoliciesTitle),
                         nameof(HelpAdminPoliciesBody),
                         nameof(HelpAdminAdminsTitle),
                         nameof(HelpAdminAdminsBody),
                         nameof(HelpAdminTerminalTitle),
                         nameof(HelpAdminTerminalBody),
                         nameof(HelpAdminLogTitle),
                         nameof(HelpAdminLogBody),
                         nameof(HelpAdminOverviewTitle),
                         nameof(HelpAdminOverviewBody),
                         nameof(HelpAdminOfflineTitle),
                         nameof(HelpAdminOfflineBody),
                         nameof(HelpAdminNetworkFoldersTitle),
                         nameof(HelpAdminNetworkFoldersBody),
                         nameof(ConnectionStateDisplay),
                         nameof(ConnectionStateHint)
                     })
            {
                OnPropertyChanged(name);
            }
        }

        /// <summary>
        /// States without a mapping fall back to the raw enum name.
        /// </summary>
        private string GetConnectionStateDisplay(ConnectionState state) => state switch
        {
            ConnectionState.Connected => T("ConnState_Connected"),
            ConnectionState.CachedConfiguration => T("ConnState_Cached"),
            ConnectionState.SafeMode => T("ConnState_SafeMode"),
            ConnectionState.NotConfigured => T("ConnState_NotConfigured"),
            _ => state.ToString()
        };

        /// <summary>
        /// Connected, and any state without a mapping, has no hint and yields an empty string.
        /// </summary>
        private string GetConnectionStateHint(ConnectionState state) => state switch
        {
            ConnectionState.CachedConfiguration => T("ConnHint_Cached"),
            ConnectionState.SafeMode => T("ConnHint_SafeMode"),
            ConnectionState.NotConfigured => T("ConnHint_NotConfigured"),
            _ => string.Empty
        };

        /// <summary>
        /// Writes the edited policies into the loaded document and saves it with the version read
        /// alongside it. The status message is worked out before Refresh and assigned after it,
        /// because Refresh sets StatusMessage too.
        /// </summary>
        private void SavePolicies()
        {
            var document = _configurationService.Current;
            if (document is null)
                return;

            // The document object is changed in place before Save, and UpdatedBy records the
            // current user as the editor.
            document.Policies = Policies.Select(p => p.ToSettings()).ToList();
            document.UpdatedBy = _authorizationService.CurrentUserName;
            var result = _configurationService.Save(document, document.Version);
            if (result.IsSuccess)
                LogAdminAction("ConfigurationSaved", T("LogDetails_PolicySettingsUpdated"));

            // On failure a ConfigErr_ message is localized and any other message is used as it is;
            // only a null ErrorMessage falls back to the generic text.
            var message = result.IsSuccess ? T("Status_PoliciesSaved") : LocalizeMaybe(result.ErrorMessage) ?? T("Status_UnableSavePolicies");
            Refresh();
            StatusMessage = message;
        }

        /// <summary>
        /// Shared can-execute test for applying and deleting presets: administrator, Connected
        /// state and a selected preset.
        /// </summary>
        private bool CanApplyOrDeletePreset()
            => IsAdministrator && CanEditConfiguration && SelectedPolicyPreset is not null;

        /// <summary>
        /// After confirmation, replaces only the editor contents with the preset's rules, built
        /// through DefaultConfigurationFactory. Nothing is saved here: SavePolicies must follow,
        /// and any Refresh in between rebuilds the editor from the document and drops the applied
        /// preset.
        /// </summary>
        private void ApplyPolicyPreset()
        {
            var preset = SelectedPolicyPreset;
            if (preset is null)
                return;

            if (!MessageDialog.ShowConfirm(
                    T("Dialog_ApplyPreset_Title"),
                    _localization.FormatText("Dialog_ApplyPreset_Instruction", preset.Name),
                    T("Dialog_ApplyPreset_Content")))
            {
                return;
            }

            var materialized = DefaultConfigurationFactory.BuildPoliciesFromPreset(preset.Policies);
            Policies.Clear();
            foreach (var policy in materialized.OrderBy(p => p.Id))
                Policies.Add(new PolicyEditorItem(policy, _policyModeOptions));

            // HasPolicies can change from false to true here, which also enables
            // SavePolicyPresetAs.
            OnPropertyChanged(nameof(HasPolicies));
            SavePolicyPresetAsCommand.NotifyCanExecuteChanged();
            StatusMessage = T("Status_PresetApplied");
        }

        /// <summary>
        /// Stores the current editor rules as a named preset, defaulting the prompt to the selected
        /// preset's name. A cancelled prompt does nothing, and a blank name only sets a status
        /// message.
        /// </summary>
        private void SavePolicyPresetAs()
        {
            var document = _configurationService.Current;
            if (document is null)
                return;

            if (!MessageDialog.ShowPrompt(
                    T("Dialog_SavePreset_Title"),
                    T("Dialog_SavePreset_Instruction"),
                    out var name,
                    SelectedPolicyPreset?.Name))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                StatusMessage = T("Status_PresetNameRequired");
                return;
            }

            // Documents without a preset list get an empty one here, so the lookup and add below
            // work.
            document.PolicyPresets ??= new List<PolicyPreset>();
            // Names are matched ignoring case. An existing preset is replaced only after
            // confirmation and is removed before the new one is added.
            var existing = document.PolicyPresets.FirstOrDefault(p =>
                string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (existing is not null)
            {
                if (!MessageDialog.ShowConfirm(
                        T("Dialog_OverwritePreset_Title"),
                        _localization.FormatText("Dialog_OverwritePreset_Instruction", existing.Name),
                        null))
                {
                    return;
                }

                document.PolicyPresets.Remove(existing);
            }

            // materialized captures the editor state, which may not be saved yet. The preset
            // receives each rule after DefaultConfigurationFactory.ClonePolicy, while materialized
            // is kept for RestorePolicyEditor.
            var materialized = Policies.Select(p => p.ToSettings()).ToList();
            var retained = materialized.Select(DefaultConfigurationFactory.ClonePolicy).ToList();
            document.PolicyPresets.Add(new PolicyPreset
            {
                Name = name.Trim(),
                Policies = retained
            });

            document.UpdatedBy = _authorizationService.CurrentUserName;
            // The same trimmed name is stored as the preferred preset, so the reload in Refresh
            // selects the preset just saved.
            _preferredPresetName = name.Trim();
            var result = _configurationService.Save(document, document.Version);
            if (result.IsSuccess)
                LogAdminAction("PolicyPresetSaved", $"{T("LogDetails_PolicyPresetSaved")} {name.Trim()}");

            var message = result.IsSuccess ? T("Status_PresetSaved") : LocalizeMaybe(result.ErrorMessage) ?? T("Status_UnableSavePreset");
            // Refresh rebuilds the editor from the document's saved policies, which this method
            // leaves unchanged. For example, if an administrator edits a rule, saves a preset
            // without saving policies, and the save succeeds, RestorePolicyEditor puts the edited
            // rules back into the editor.
            Refresh();
            if (result.IsSuccess)
                RestorePolicyEditor(materialized);
            StatusMessage = message;
        }

        /// <summary>
        /// Deletes the selected preset after confirmation, matching names ignoring case. If nothing
        /// matched, the method returns without saving and without a status message.
        /// </summary>
        private void DeletePolicyPreset()
        {
            var document = _configurationService.Current;
            var selected = SelectedPolicyPreset;
            if (document is null || selected is null)
                return;

            if (!MessageDialog.ShowConfirm(
                    T("Dialog_DeletePreset_Title"),
                    _localization.FormatText("Dialog_DeletePreset_Instruction", selected.Name),
                    null))
            {
                return;
            }

            document.PolicyPresets ??= new List<PolicyPreset>();
            var removed = document.PolicyPresets.RemoveAll(p =>
                string.Equals(p.Name, selected.Name, StringComparison.OrdinalIgnoreCase));
            if (removed == 0)
                return;

            // Captures the editor state before Refresh so unsaved rule edits can be restored after
            // a successful save.
            var materialized = Policies.Select(p => p.ToSettings()).ToList();
            document.UpdatedBy = _authorizationService.CurrentUserName;
            // Clearing the preferred name means the reload selects no preset instead of looking
            // for the deleted one.
            _preferredPresetName = null;
            var result = _configurationService.Save(document, document.Version);
            if (result.IsSuccess)
                LogAdminAction("PolicyPresetDeleted", $"{T("LogDetails_PolicyPresetDeleted")} {selected.Name}");

            var message = result.IsSuccess ? T("Status_PresetDeleted") : LocalizeMaybe(result.ErrorMessage) ?? T("Status_UnableDeletePreset");
            Refresh();
            if (result.IsSuccess)
                RestorePolicyEditor(materialized);
            StatusMessage = message;
        }

        /// <summary>
        /// Rebuilds the editor from the given rules in Id order, the same order Refresh uses.
        /// </summary>
        private void RestorePolicyEditor(IEnumerable<PolicySettings> policies)
        {
            Policies.Clear();
            foreach (var policy in policies.OrderBy(p => p.Id))
                Policies.Add(new PolicyEditorItem(policy, _policyModeOptions));

            // Raised because the editor was refilled outside Refresh; HasPolicies feeds
            // SavePolicyPresetAs's can-execute.
            OnPropertyChanged(nameof(HasPolicies));
            SavePolicyPresetAsCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Adds the typed or picked account after normalizing it. A blank entry is ignored without
        /// a message, and an entry that fails normalization only sets an error status.
        /// </summary>
        private void AddAdministrator()
        {
            if (string.IsNullOrWhiteSpace(NewAdministrator))
                return;
            if (!AdministratorRules.TryNormalizeAccountName(NewAdministrator, out var account))
            {
                StatusMessage = T("Status_InvalidAccountName");
                return;
            }

            var document = _configurationService.Current;
            if (document is null)
                return;

            string? statusMessage = null;
            // The duplicate test ignores case, so when the list holds "Admin1", adding "ADMIN1"
            // saves nothing. statusMessage then stays null and the status set by Refresh is kept.
            if (!document.Administrators.Any(a => string.Equals(a, account, StringComparison.OrdinalIgnoreCase)))
            {
                document.Administrators.Add(account);
                document.UpdatedBy = _authorizationService.CurrentUserName;
                var result = _configurationService.Save(document, document.Version);
                if (result.IsSuccess)
                    LogAdminAction("AdministratorAdded", account);
                statusMessage = result.IsSuccess
                    ? T("Status_AdministratorAdded")
                    : LocalizeMaybe(result.ErrorMessage) ?? T("Status_UnableAddAdministrator");
            }

            // The input boxes are cleared whether or not anything was saved.
            NewAdministrator = string.Empty;
            AdminSearchPrefix = string.Empty;
            Refresh();
            if (statusMessage is not null)
                StatusMessage = statusMessage;
        }

        /// <summary>
        /// Removes the account selected in the list or, when nothing is selected, the typed name.
        /// Matching ignores case, and unlike AddAdministrator the name is not normalized first.
        /// </summary>
        private void RemoveAdministrator()
        {
            var target = !string.IsNullOrWhiteSpace(SelectedAdministrator)
                ? SelectedAdministrator
                : NewAdministrator;
            if (string.IsNullOrWhiteSpace(target))
                return;

            var document = _configurationService.Current;
            if (document is null)
                return;

            // AdministratorRules.CanRemove is checked before the confirmation dialog, so a refused
            // removal sets only a status message and shows no dialog.
            if (!AdministratorRules.CanRemove(document.Administrators, target))
            {
                StatusMessage = T("Status_CannotRemoveLastAdministrator");
                return;
            }

            if (!MessageDialog.ShowConfirm(
                    T("Dialog_RemoveAdmin_Title"),
                    _localization.FormatText("Dialog_RemoveAdmin_Instruction", target),
                    T("Dialog_RemoveAdmin_Content")))
            {
                return;
            }

            document.Administrators.RemoveAll(a => string.Equals(a, target, StringComparison.OrdinalIgnoreCase));
            document.UpdatedBy = _authorizationService.CurrentUserName;
            var result = _configurationService.Save(document, document.Version);
            if (result.IsSuccess)
                LogAdminAction("AdministratorRemoved", target);

            var message = result.IsSuccess
                ? T("Status_AdministratorRemoved")
                : LocalizeMaybe(result.ErrorMessage) ?? T("Status_UnableRemoveAdministrator");

            NewAdministrator = string.Empty;
            SelectedAdministrator = string.Empty;
            Refresh();
            StatusMessage = message;
        }

        /// <summary>
        /// Switches to another configuration file. The checks run in order: non-blank path, valid
        /// file, derivable root folder, write access to the root. The path is persisted only after
        /// all of them pass, and the first failure stops the method with a status message.
        /// </summary>
        private void UpdateConnectionPath()
        {
            if (string.IsNullOrWhiteSpace(NewConfigurationPath))
                return;

            if (!_configurationService.ValidateConfigurationFile(NewConfigurationPath, out var validationFailure))
            {
                StatusMessage = LocalizeMaybe(validationFailure) ?? T("Status_InvalidConfigurationFile");
                return;
            }

            var configRoot = PathConstants.GetConfigurationRootPath(NewConfigurationPath);
            if (configRoot is null)
            {
                StatusMessage = T("Status_InvalidConfigurationFile");
                return;
            }

            if (!_configurationService.TestRuntimeWriteAccess(configRoot, out var rootFailure))
            {
                // Each failure text is localized when it is a ConfigErr_ key and used as it is
                // otherwise; a null failure text falls back to the generic invalid-file message.
                StatusMessage = LocalizeMaybe(rootFailure) ?? rootFailure ?? T("Status_InvalidConfigurationFile");
                return;
            }

            // Exceptions while persisting the path are reported through ErrorReporter and shown in
            // the status with their message; nothing after this point runs in that case.
            try
            {
                _connectionService.SaveConfigurationPath(NewConfigurationPath);
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex);
                StatusMessage = _localization.FormatText("Status_ConnectionSaveFailed", ex.Message);
                return;
            }

            // The new file is loaded and its snapshot applied right away, the admin action is
            // logged with the new path, and Refresh then rebuilds the view from the new
            // configuration.
            var state = ConnectionSnapshot.From(_configurationService.Load());
            _connectionStateManager.Apply(state);
            LogAdminAction("ConnectionPathUpdated", NewConfigurationPath);
            Refresh();
            StatusMessage = T("Status_ConnectionPathUpdated");
        }

        /// <summary>
        /// Searches with the prefix box or, when it is blank, the typed name, and keeps at most 20
        /// accounts. A blank search is still passed on, and the old results and selection are
        /// cleared first.
        /// </summary>
        private void SearchAdUsers()
        {
            var search = !string.IsNullOrWhiteSpace(AdminSearchPrefix)
                ? AdminSearchPrefix
                : NewAdministrator;

            AdSearchResults.Clear();
            SelectedAdResult = null;
            foreach (var account in _activeDirectoryUserService.SearchAccounts(search, 20))
                AdSearchResults.Add(account);

            OnPropertyChanged(nameof(HasAdSearchResults));
            StatusMessage = HasAdSearchResults
                ? _localization.FormatText("Status_AdUsersFound", AdSearchResults.Count)
                : T("Status_AdUsersNotFound");
        }

        /// <summary>
        /// Only fills NewConfigurationPath after checking that the chosen folder holds a settings
        /// file; the path is not applied until UpdateConnectionPath runs. A cancelled or blank pick
        /// does nothing.
        /// </summary>
        private void BrowseConfigurationPath()
        {
            var folder = FolderPicker.PickFolder(T("FolderPicker_SelectConfigRoot"));

            if (string.IsNullOrWhiteSpace(folder))
                return;

            var settingsPath = PathConstants.GetSettingsFilePath(folder);
            if (!File.Exists(settingsPath))
            {
                // The status message is formatted with the expected settings file name and folder
                // name, given here as literal strings.
                StatusMessage = _localization.FormatText(
                    "Status_SettingsNotFoundInFolder",
                    "Lormetra.ModelGuard.Settings.json",
                    "01_Config_ReadOnly");
                return;
            }

            NewConfigurationPath = settingsPath;
            StatusMessage = T("Status_ConfigFolderSelected");
        }

        /// <summary>
        /// Copies one localized line per value to the clipboard. The values come from the last
        /// Refresh and are not reloaded here, and the current StatusMessage is included before it
        /// is replaced.
        /// </summary>
        private void CopyDiagnostics()
        {
            var builder = new StringBuilder();
            builder.AppendLine(_localization.FormatText("Diag_ConnectionState", ConnectionStateText));
            builder.AppendLine(_localization.FormatText("Diag_ConnectionDisplay", ConnectionStateDisplay));
            builder.AppendLine(_localization.FormatText("Diag_ConfigurationRoot", ConfigurationRootPath));
            builder.AppendLine(_localization.FormatText("Diag_ConfigurationPath", ConfigurationPath));
            builder.AppendLine(_localization.FormatText("Diag_ConfigurationId", ConfigurationId));
            builder.AppendLine(_localization.FormatText("Diag_ConfigurationVersion", ConfigurationVersion));
            builder.AppendLine(_localization.FormatText("Diag_LastUpdatedUtc", LastUpdatedUtc));
            builder.AppendLine(_localization.FormatText("Diag_CurrentUser", CurrentUserName));
            builder.AppendLine(_localization.FormatText("Diag_Administrator", IsAdministrator));
            builder.AppendLine(_localization.FormatText("Diag_PluginVersion", PluginVersion));
            builder.AppendLine(_localization.FormatText("Diag_RevitVersion", RevitVersion));
            builder.AppendLine(_localization.FormatText("Diag_LocalCache", HasLocalCache));
            builder.AppendLine(_localization.FormatText("Diag_Status", StatusMessage));

            Clipboard.SetText(builder.ToString());
            StatusMessage = T("Status_DiagnosticsCopied");
        }

        /// <summary>
        /// Public entry point for reloading the log; it uses the current LogSearchText.
        /// </summary>
        public void ReloadLog()
            => ApplyLogFilter();

        /// <summary>
        /// Public so the view can reload active clients without a full Refresh; the list is
        /// replaced and HasTerminalClients raised.
        /// </summary>
        public void ReloadTerminal()
        {
            TerminalClients.Clear();
            foreach (var client in _terminalService.GetActiveClients())
                TerminalClients.Add(client);
            OnPropertyChanged(nameof(HasTerminalClients));
        }

        /// <summary>
        /// Reads the 1000 most recent entries, keeps those matching LogSearchText and shows them
        /// newest first. It always overwrites StatusMessage with a count or an empty-log message,
        /// which is why Refresh sets its own status afterwards.
        /// </summary>
        private void ApplyLogFilter()
        {
            LogEntries.Clear();
            var entries = _eventLogService.ReadRecent(1000)
                .Where(MatchesLogFilter)
                .OrderByDescending(e => e.TimestampUtc);

            foreach (var entry in entries)
                LogEntries.Add(entry);

            OnPropertyChanged(nameof(HasLogEntries));
            if (LogEntries.Count == 0)
            {
                // With no matches, the status names the log file path when the service reports
                // one, and otherwise a message about the log not being set up.
                var logPath = _configurationService.GetLogFilePath();
                StatusMessage = string.IsNullOrWhiteSpace(logPath)
                    ? T("Status_LogNoEntriesUnconfigured")
                    : _localization.FormatText("Status_LogNoEntriesWithPath", logPath);
            }
            else
            {
                StatusMessage = _localization.FormatText("Status_LogEntriesCount", LogEntries.Count);
            }
        }

        /// <summary>
        /// A blank search matches every entry. Otherwise the trimmed text is searched
        /// case-insensitively as a substring of seven fields, with null fields treated as empty.
        /// For example, "  admin " becomes "admin" and matches every entry written by
        /// LogAdminAction, whose PolicyId is "admin".
        /// </summary>
        private bool MatchesLogFilter(EventLogEntry entry)
        {
            if (string.IsNullOrWhiteSpace(LogSearchText))
                return true;

            var search = LogSearchText.Trim();
            return (entry.UserName ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase)
                || (entry.MachineName ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase)
                || (entry.PolicyId ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase)
                || (entry.PolicyMode ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase)
                || (entry.Result ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase)
                || (entry.Details ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase)
                || (entry.Justification ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Admin actions share the event log with policy events, marked by PolicyId "admin" and
        /// PolicyMode "Admin"; Result carries the action name and Details its subject.
        /// </summary>
        private void LogAdminAction(string result, string details)
        {
            _eventLogService.Append(new EventLogEntry
            {
                UserName = _authorizationService.CurrentUserName,
                PolicyId = "admin",
                PolicyMode = "Admin",
                Result = result,
                Details = details
            });
        }

        /// <summary>
        /// Short helper used by all label properties and status messages.
        /// </summary>
        private string T(string key) => _localization.Localize(key);

        /// <summary>
        /// Parses a colour string with BrushConverter, casts the result to SolidColorBrush and
        /// freezes it for the static fields above.
        /// </summary>
        private static Brush CreateFrozenBrush(string hex)
        {
            var brush = (SolidColorBrush)new BrushConverter().ConvertFromString(hex)!;
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Only messages starting with "ConfigErr_" are treated as localization keys; for example,
        /// "ConfigErr_X" becomes T("ConfigErr_X"), and any other text is returned unchanged. Null
        /// and whitespace are returned as they came, so the callers' ?? fallbacks apply only to
        /// null.
        /// </summary>
        private string? LocalizeMaybe(string? message)
        {
            if (string.IsNullOrWhiteSpace(message))
                return message;
            if (message.StartsWith("ConfigErr_", StringComparison.Ordinal))
                return T(message);
            return message;
        }

        /// <summary>
        /// Null when there is no license manager; every license property below checks for that.
        /// </summary>
        public LicenseState? LicenseState => _licenseManager?.State;

        /// <summary>
        /// Chooses between two fixed labels using the same IsReady test as IsRussianSelected; it is
        /// raised from NotifyLicenseChanged.
        /// </summary>
        public string LicenseNavLabel
            => _localization.IsReady() ? "Лицензия" : "License";

        /// <summary>
        /// These labels call Localize directly and are raised from OnLanguageChanged, not from
        /// NotifyLocalizedLabelsChanged.
        /// </summary>
        public string UpdateChecksLabel => _localization.Localize("UpdateChecks_Label");
        public string UpdateChecksTooltip => _localization.Localize("UpdateChecks_Tooltip");
        public string CheckUpdatesNowLabel => _localization.Localize("UpdateChecks_CheckNowLabel");
        public string CheckUpdatesNowTooltip => _localization.Localize("UpdateChecks_CheckNowTooltip");

        /// <summary>
        /// Hidden for app-store packages; CheckUpdatesNowAsync repeats the test, so the command
        /// does nothing there even if invoked.
        /// </summary>
        public bool CanCheckUpdatesNow => !ModelGuardApplication.IsAppStorePackage;

        public RelayCommand CheckUpdatesNowCommand { get; }

        /// <summary>
        /// Returns a completed task for app-store packages; otherwise passes the language flag and
        /// host version on to UpdateChecks.
        /// </summary>
        private Task CheckUpdatesNowAsync()
        {
            if (ModelGuardApplication.IsAppStorePackage)
                return Task.CompletedTask;

            return UpdateChecks.CheckForUpdatesAsync(_localization.IsReady(), Host.RevitVersion);
        }

        /// <summary>
        /// The preference is written to the store only when the value actually changes.
        /// </summary>
        public bool UpdateChecksEnabled
        {
            get => _updateChecksEnabled;
            set
            {
                if (!SetProperty(ref _updateChecksEnabled, value))
                    return;
                _uiPreferencesStore.SaveUpdateChecksEnabled(value);
            }
        }

        /// <summary>
        /// Hidden without license data. Shown when unlicensed, or when a trial or subscription has
        /// at most 3 days left; for example, a trial with 3 days left shows it and one with 4 does
        /// not.
        /// </summary>
        public bool IsLicenseIndicatorVisible
        {
            get
            {
                if (LicenseState is null) return false;
                if (!LicenseState.IsLicensed) return true;
                if (LicenseState.IsTrial && LicenseState.DaysLeft <= 3) return true;
                if (LicenseState.IsSubscription && LicenseState.DaysLeft <= 3) return true;
                return false;
            }
        }

        /// <summary>
        /// A new brush is created on every read: the first colour for missing or unlicensed state,
        /// the second for a licensed state whose indicator is shown near expiry.
        /// </summary>
        public Brush LicenseIndicatorBrush
        {
            get
            {
                if (LicenseState is null || !LicenseState.IsLicensed)
                    return new SolidColorBrush(Color.FromRgb(0xDC, 0x26, 0x26)); // красный
                return new SolidColorBrush(Color.FromRgb(0xD9, 0x77, 0x06)); // жёлтый
            }
        }

        /// <summary>
        /// Trial is checked before subscription, so a trial state always gets the days-left text. A
        /// subscription without ExpiresAt shows an "active" word instead of a date, and any other
        /// state gets the inactive message.
        /// </summary>
        public string LicenseTooltip
        {
            get
            {
                if (LicenseState is null) return string.Empty;
                if (LicenseState.IsTrial)
                    return _localization.IsReady()
                        ? $"Триальный период. Осталось дней: {LicenseState.DaysLeft}.\nНажмите для управления лицензией или ввода ключа."
                        : $"Trial period. Days remaining: {LicenseState.DaysLeft}.\nClick to manage license or activate key.";
                if (LicenseState.IsSubscription)
                {
                    var date = LicenseState.ExpiresAt?.ToString("dd.MM.yyyy")
                        ?? (_localization.IsReady() ? "активна" : "active");
                    return _localization.IsReady()
                        ? $"Подписка активна до {date}.\nНажмите для управления лицензией."
                        : $"Subscription active until {date}.\nClick to manage license.";
                }
                return _localization.IsReady()
                    ? "Лицензия не активна.\nНажмите для активации ключа."
                    : "License is not active.\nClick to activate key.";
            }
        }

        /// <summary>
        /// Opens the license window modally. When the host process has a main window, that window
        /// is set as the owner through WindowInteropHelper. A language switch inside the dialog is
        /// forwarded to the localization service, and after the dialog closes the license
        /// properties are re-raised.
        /// </summary>
        private void OpenLicense()
        {
            if (_licenseManager is null) return;

            var win = new LicenseWindow(_licenseManager, IsRussianSelected);
            var revitHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            if (revitHandle != IntPtr.Zero)
            {
                var helper = new System.Windows.Interop.WindowInteropHelper(win);
                helper.Owner = revitHandle;
            }
            win.LanguageChanged += (_, isRu) => _localization.Apply(isRu
                ? UiLanguage.Russian
                : UiLanguage.English, true);
            win.ShowDialog();
            NotifyLicenseChanged();
        }

        /// <summary>
        /// Public so code outside this class can report license changes. OnLanguageChanged calls it
        /// too, because the tooltip and the nav label depend on the language.
        /// </summary>
        public void NotifyLicenseChanged()
        {
            OnPropertyChanged(nameof(LicenseState));
            OnPropertyChanged(nameof(IsLicenseIndicatorVisible));
            OnPropertyChanged(nameof(LicenseIndicatorBrush));
            OnPropertyChanged(nameof(LicenseTooltip));
            OnPropertyChanged(nameof(LicenseNavLabel));
        }
    }
}
