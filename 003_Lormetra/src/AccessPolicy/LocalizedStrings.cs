/*
 * Holds the string keys that UI code passes to ILocalizationService.Localize or FormatText to
 * fetch translated text. The keys are grouped by a prefix that names a screen or feature, such as
 * Nav_, Button_, Status_, Help_User_ or ConfigErr_. The class holds only constants and no logic.
 * Declaration order has no effect on lookup, so keys with the same prefix can sit in more than one
 * block, as the Status_ keys do. Because every member is const, each referencing assembly compiles
 * the string into its own code, so a changed value reaches a consumer only after that consumer is
 * rebuilt.
 */
namespace AccessPolicy;

/// <summary>
/// Keys of the localized text resources.
/// </summary>
public static class LocalizedStrings
{
    /// <summary>
    /// Each value equals its constant name and is passed as the key to ILocalizationService.Localize or
    /// FormatText. Changing a value without renaming the resource entry breaks that lookup. A
    /// duplicate value would make two constants resolve to the same text.
    /// </summary>
    public const string App_BrandName = "App_BrandName";
    /// <summary>
    /// The Format suffix names text that is meant to take arguments through FormatText, so the
    /// placeholders in each language's resource entry and the arguments callers pass have to agree.
    /// </summary>
    public const string App_WindowTitleFormat = "App_WindowTitleFormat";
    /// <summary>
    /// A generic dialog caption, kept apart from the per-dialog Dialog_*_Title keys further down.
    /// </summary>
    public const string Dialog_DefaultTitle = "Dialog_DefaultTitle";
    /// <summary>
    /// There is one ribbon tooltip for each of the four connection states named by the ConnState_
    /// keys (Connected, Cached, SafeMode, NotConfigured), plus Fallback, which has no ConnState_
    /// counterpart.
    /// </summary>
    public const string Ribbon_ToolTip_Connected = "Ribbon_ToolTip_Connected";
    public const string Ribbon_ToolTip_Cached = "Ribbon_ToolTip_Cached";
    public const string Ribbon_ToolTip_SafeMode = "Ribbon_ToolTip_SafeMode";
    public const string Ribbon_ToolTip_NotConfigured = "Ribbon_ToolTip_NotConfigured";
    public const string Ribbon_ToolTip_Fallback = "Ribbon_ToolTip_Fallback";
    /// <summary>
    /// There is one Nav_ key for each of the eight names in NavigationTabs, declared in a different
    /// order. Nothing in either class links the two, so a tab added to one needs its partner added
    /// to the other by hand.
    /// </summary>
    public const string Nav_HowToUse = "Nav_HowToUse";
    public const string Nav_Overview = "Nav_Overview";
    public const string Nav_Rules = "Nav_Rules";
    public const string Nav_Policies = "Nav_Policies";
    public const string Nav_Administrators = "Nav_Administrators";
    public const string Nav_Terminal = "Nav_Terminal";
    public const string Nav_Log = "Nav_Log";
    public const string Nav_Connection = "Nav_Connection";
    /// <summary>
    /// Button_Yes and Button_No are separate entries from Common_Yes and Common_No below, so each
    /// pair can be translated differently.
    /// </summary>
    public const string Button_Refresh = "Button_Refresh";
    public const string Button_CopyDiagnostics = "Button_CopyDiagnostics";
    public const string Button_SavePolicies = "Button_SavePolicies";
    public const string Button_ApplyPreset = "Button_ApplyPreset";
    public const string Button_SavePresetAs = "Button_SavePresetAs";
    public const string Button_DeletePreset = "Button_DeletePreset";
    public const string Button_SearchAd = "Button_SearchAd";
    public const string Button_Add = "Button_Add";
    public const string Button_RemoveSelected = "Button_RemoveSelected";
    public const string Button_Browse = "Button_Browse";
    public const string Button_UpdateConnection = "Button_UpdateConnection";
    public const string Button_Cancel = "Button_Cancel";
    public const string Button_Confirm = "Button_Confirm";
    public const string Button_Continue = "Button_Continue";
    public const string Button_OK = "Button_OK";
    public const string Button_Yes = "Button_Yes";
    public const string Button_No = "Button_No";
    /// <summary>
    /// Three section headings come first, then eleven field labels. The Diag_ block further down
    /// covers a similar but not identical set of thirteen fields, adding ConnectionDisplay and
    /// Status, so a field added to one list does not appear in the other.
    /// </summary>
    public const string Overview_SectionStatus = "Overview_SectionStatus";
    public const string Overview_SectionConfiguration = "Overview_SectionConfiguration";
    public const string Overview_SectionSession = "Overview_SectionSession";
    public const string Overview_LabelConnection = "Overview_LabelConnection";
    public const string Overview_LabelRootPath = "Overview_LabelRootPath";
    public const string Overview_LabelSettingsPath = "Overview_LabelSettingsPath";
    public const string Overview_LabelConfigurationId = "Overview_LabelConfigurationId";
    public const string Overview_LabelVersion = "Overview_LabelVersion";
    public const string Overview_LabelLastUpdateUtc = "Overview_LabelLastUpdateUtc";
    public const string Overview_LabelUser = "Overview_LabelUser";
    public const string Overview_LabelAdministrator = "Overview_LabelAdministrator";
    public const string Overview_LabelPlugin = "Overview_LabelPlugin";
    public const string Overview_LabelRevit = "Overview_LabelRevit";
    public const string Overview_LabelLocalCache = "Overview_LabelLocalCache";
    public const string Common_Yes = "Common_Yes";
    public const string Common_No = "Common_No";
    public const string Rules_Intro = "Rules_Intro";
    /// <summary>
    /// The Policies_ keys cover an empty-state text, a notice that editing is locked, preset and
    /// mode labels, the notification and justification options, and the controls for the
    /// approved-path list.
    /// </summary>
    public const string Policies_Empty = "Policies_Empty";
    public const string Policies_EditLocked = "Policies_EditLocked";
    public const string Policies_PresetLabel = "Policies_PresetLabel";
    public const string Policies_ModeLabel = "Policies_ModeLabel";
    public const string Policies_NotificationMessage = "Policies_NotificationMessage";
    /// <summary>
    /// This pairs with Policies_NotificationMessage above, which gives the option and its text two
    /// separate keys.
    /// </summary>
    public const string Policies_UseCustomNotification = "Policies_UseCustomNotification";
    public const string Policies_RequireJustification = "Policies_RequireJustification";
    public const string Policies_MinJustificationLength = "Policies_MinJustificationLength";
    /// <summary>
    /// The approved-path list has a label, a hint and add and remove texts, each under its own key
    /// rather than reusing the generic Button_Add or Button_RemoveSelected.
    /// </summary>
    public const string Policies_ApprovedPathsLabel = "Policies_ApprovedPathsLabel";
    public const string Policies_ApprovedPathsHint = "Policies_ApprovedPathsHint";
    public const string Policies_AddApprovedPath = "Policies_AddApprovedPath";
    public const string Policies_RemoveApprovedPath = "Policies_RemoveApprovedPath";
    /// <summary>
    /// There are two folder-picker captions: this one for approved family paths, and
    /// FolderPicker_SelectConfigRoot further down for the configuration root.
    /// </summary>
    public const string FolderPicker_SelectApprovedFamilyPath = "FolderPicker_SelectApprovedFamilyPath";
    /// <summary>
    /// Each confirmation dialog has a Title and an Instruction key. ApplyPreset and RemoveAdmin
    /// also have a Content key. Overwriting a preset has its own pair instead of reusing the
    /// SavePreset keys.
    /// </summary>
    public const string Dialog_ApplyPreset_Title = "Dialog_ApplyPreset_Title";
    public const string Dialog_ApplyPreset_Instruction = "Dialog_ApplyPreset_Instruction";
    public const string Dialog_ApplyPreset_Content = "Dialog_ApplyPreset_Content";
    public const string Dialog_SavePreset_Title = "Dialog_SavePreset_Title";
    public const string Dialog_SavePreset_Instruction = "Dialog_SavePreset_Instruction";
    public const string Dialog_OverwritePreset_Title = "Dialog_OverwritePreset_Title";
    public const string Dialog_OverwritePreset_Instruction = "Dialog_OverwritePreset_Instruction";
    public const string Dialog_DeletePreset_Title = "Dialog_DeletePreset_Title";
    public const string Dialog_DeletePreset_Instruction = "Dialog_DeletePreset_Instruction";
    /// <summary>
    /// Preset status texts come in success and failure pairs, saved against UnableSave and deleted
    /// against UnableDelete. A separate key covers a missing preset name. More Status_ keys follow
    /// after the ConnHint_ block.
    /// </summary>
    public const string Status_PresetApplied = "Status_PresetApplied";
    public const string Status_PresetSaved = "Status_PresetSaved";
    public const string Status_UnableSavePreset = "Status_UnableSavePreset";
    public const string Status_PresetDeleted = "Status_PresetDeleted";
    public const string Status_UnableDeletePreset = "Status_UnableDeletePreset";
    public const string Status_PresetNameRequired = "Status_PresetNameRequired";
    /// <summary>
    /// There are three LogDetails_ keys. The third, LogDetails_PolicySettingsUpdated, sits further
    /// down after the Diag_ block.
    /// </summary>
    public const string LogDetails_PolicyPresetSaved = "LogDetails_PolicyPresetSaved";
    public const string LogDetails_PolicyPresetDeleted = "LogDetails_PolicyPresetDeleted";
    /// <summary>
    /// Each of the two administrator entry inputs, directory search and manual entry, has both a
    /// Label key and a Tooltip key.
    /// </summary>
    public const string Admin_SectionTitle = "Admin_SectionTitle";
    public const string Admin_SearchAdLabel = "Admin_SearchAdLabel";
    public const string Admin_SearchAdTooltip = "Admin_SearchAdTooltip";
    public const string Admin_ManualEntryLabel = "Admin_ManualEntryLabel";
    public const string Admin_ManualEntryTooltip = "Admin_ManualEntryTooltip";
    /// <summary>
    /// These are an empty-state text and six column headers. The Log_ block that follows has the
    /// same shape, with an added search tooltip and eight columns.
    /// </summary>
    public const string Terminal_Empty = "Terminal_Empty";
    public const string Terminal_Col_User = "Terminal_Col_User";
    public const string Terminal_Col_Machine = "Terminal_Col_Machine";
    public const string Terminal_Col_Revit = "Terminal_Col_Revit";
    public const string Terminal_Col_Plugin = "Terminal_Col_Plugin";
    public const string Terminal_Col_LastActivityUtc = "Terminal_Col_LastActivityUtc";
    public const string Terminal_Col_ConnectionState = "Terminal_Col_ConnectionState";
    public const string Log_SearchTooltip = "Log_SearchTooltip";
    public const string Log_Empty = "Log_Empty";
    public const string Log_Col_TimestampUtc = "Log_Col_TimestampUtc";
    public const string Log_Col_User = "Log_Col_User";
    public const string Log_Col_Machine = "Log_Col_Machine";
    public const string Log_Col_Policy = "Log_Col_Policy";
    public const string Log_Col_Mode = "Log_Col_Mode";
    public const string Log_Col_Result = "Log_Col_Result";
    public const string Log_Col_Justification = "Log_Col_Justification";
    public const string Log_Col_Details = "Log_Col_Details";
    /// <summary>
    /// The connection screen has two texts of its own; its button text comes from Button_Browse and
    /// Button_UpdateConnection above.
    /// </summary>
    public const string Connection_Intro = "Connection_Intro";
    public const string Connection_CurrentPathLabel = "Connection_CurrentPathLabel";
    /// <summary>
    /// User help is laid out as Title and Body pairs. The exception is the rules topic, which has a
    /// Title and an Intro, then one text for each of the three PolicyMode members: Disabled,
    /// Justify and StrictBlock.
    /// </summary>
    public const string Help_User_WhatTitle = "Help_User_WhatTitle";
    public const string Help_User_WhatBody = "Help_User_WhatBody";
    public const string Help_User_OpenTitle = "Help_User_OpenTitle";
    public const string Help_User_OpenBody = "Help_User_OpenBody";
    public const string Help_User_OverviewTitle = "Help_User_OverviewTitle";
    public const string Help_User_OverviewBody = "Help_User_OverviewBody";
    public const string Help_User_RulesTitle = "Help_User_RulesTitle";
    public const string Help_User_RulesIntro = "Help_User_RulesIntro";
    public const string Help_User_ModeDisabled = "Help_User_ModeDisabled";
    public const string Help_User_ModeJustify = "Help_User_ModeJustify";
    public const string Help_User_ModeStrictBlock = "Help_User_ModeStrictBlock";
    public const string Help_User_WhenTriggersTitle = "Help_User_WhenTriggersTitle";
    public const string Help_User_WhenTriggersBody = "Help_User_WhenTriggersBody";
    public const string Help_User_SomethingWrongTitle = "Help_User_SomethingWrongTitle";
    public const string Help_User_SomethingWrongBody = "Help_User_SomethingWrongBody";
    /// <summary>
    /// Admin help uses the same Title and Body pattern across ten topics. The exception is first
    /// setup, which has a Title and an Intro followed by two option texts, CreateNew and
    /// ConnectExisting.
    /// </summary>
    public const string Help_Admin_RoleTitle = "Help_Admin_RoleTitle";
    public const string Help_Admin_RoleBody = "Help_Admin_RoleBody";
    public const string Help_Admin_FirstSetupTitle = "Help_Admin_FirstSetupTitle";
    public const string Help_Admin_FirstSetupIntro = "Help_Admin_FirstSetupIntro";
    public const string Help_Admin_CreateNew = "Help_Admin_CreateNew";
    public const string Help_Admin_ConnectExisting = "Help_Admin_ConnectExisting";
    public const string Help_Admin_ChangeConfigTitle = "Help_Admin_ChangeConfigTitle";
    public const string Help_Admin_ChangeConfigBody = "Help_Admin_ChangeConfigBody";
    public const string Help_Admin_PoliciesTitle = "Help_Admin_PoliciesTitle";
    public const string Help_Admin_PoliciesBody = "Help_Admin_PoliciesBody";
    public const string Help_Admin_AdminsTitle = "Help_Admin_AdminsTitle";
    public const string Help_Admin_AdminsBody = "Help_Admin_AdminsBody";
    public const string Help_Admin_TerminalTitle = "Help_Admin_TerminalTitle";
    public const string Help_Admin_TerminalBody = "Help_Admin_TerminalBody";
    public const string Help_Admin_LogTitle = "Help_Admin_LogTitle";
    public const string Help_Admin_LogBody = "Help_Admin_LogBody";
    public const string Help_Admin_OverviewTitle = "Help_Admin_OverviewTitle";
    public const string Help_Admin_OverviewBody = "Help_Admin_OverviewBody";
    public const string Help_Admin_OfflineTitle = "Help_Admin_OfflineTitle";
    public const string Help_Admin_OfflineBody = "Help_Admin_OfflineBody";
    public const string Help_Admin_NetworkFoldersTitle = "Help_Admin_NetworkFoldersTitle";
    public const string Help_Admin_NetworkFoldersBody = "Help_Admin_NetworkFoldersBody";
    /// <summary>
    /// These are four connection-state names. ConnHint_ below supplies a hint only for the three
    /// states other than Connected, so there is no hint key for Connected.
    /// </summary>
    public const string ConnState_Connected = "ConnState_Connected";
    public const string ConnState_Cached = "ConnState_Cached";
    public const string ConnState_SafeMode = "ConnState_SafeMode";
    public const string ConnState_NotConfigured = "ConnState_NotConfigured";
    public const string ConnHint_Cached = "ConnHint_Cached";
    public const string ConnHint_SafeMode = "ConnHint_SafeMode";
    public const string ConnHint_NotConfigured = "ConnHint_NotConfigured";
    /// <summary>
    /// Further Status_ keys cover the outcomes of saving policies, adding and removing
    /// administrators, invalid input, connection-path changes, folder selection, copying
    /// diagnostics and loading the log.
    /// </summary>
    public const string Status_Ready = "Status_Ready";
    public const string Status_PoliciesSaved = "Status_PoliciesSaved";
    public const string Status_UnableSavePolicies = "Status_UnableSavePolicies";
    /// <summary>
    /// As with the preset keys, each administrator action has a success key and a matching Unable
    /// key for failure.
    /// </summary>
    public const string Status_AdministratorAdded = "Status_AdministratorAdded";
    public const string Status_UnableAddAdministrator = "Status_UnableAddAdministrator";
    public const string Dialog_RemoveAdmin_Title = "Dialog_RemoveAdmin_Title";
    public const string Dialog_RemoveAdmin_Instruction = "Dialog_RemoveAdmin_Instruction";
    public const string Dialog_RemoveAdmin_Content = "Dialog_RemoveAdmin_Content";
    public const string Status_AdministratorRemoved = "Status_AdministratorRemoved";
    public const string Status_UnableRemoveAdministrator = "Status_UnableRemoveAdministrator";
    public const string Status_InvalidConfigurationFile = "Status_InvalidConfigurationFile";
    public const string Status_ConnectionPathUpdated = "Status_ConnectionPathUpdated";
    public const string Status_ConnectionSaveFailed = "Status_ConnectionSaveFailed";
    public const string Status_InvalidAccountName = "Status_InvalidAccountName";
    /// <summary>
    /// This is a separate key from Status_UnableRemoveAdministrator, so refusing to remove the
    /// final administrator has its own wording.
    /// </summary>
    public const string Status_CannotRemoveLastAdministrator = "Status_CannotRemoveLastAdministrator";
    public const string Status_AdUsersFound = "Status_AdUsersFound";
    public const string Status_AdUsersNotFound = "Status_AdUsersNotFound";
    /// <summary>
    /// The caption for picking the configuration root. The two Status_ keys after it cover a folder
    /// without settings and a folder that was accepted.
    /// </summary>
    public const string FolderPicker_SelectConfigRoot = "FolderPicker_SelectConfigRoot";
    public const string Status_SettingsNotFoundInFolder = "Status_SettingsNotFoundInFolder";
    public const string Status_ConfigFolderSelected = "Status_ConfigFolderSelected";
    public const string Status_DiagnosticsCopied = "Status_DiagnosticsCopied";
    /// <summary>
    /// The log result has three separate keys: nothing configured, nothing found at a path, and a
    /// count of entries.
    /// </summary>
    public const string Status_LogNoEntriesUnconfigured = "Status_LogNoEntriesUnconfigured";
    public const string Status_LogNoEntriesWithPath = "Status_LogNoEntriesWithPath";
    public const string Status_LogEntriesCount = "Status_LogEntriesCount";
    /// <summary>
    /// There are thirteen Diag_ labels, one for each diagnostics field. They use different names
    /// from the Overview_Label keys even where the fields match.
    /// </summary>
    public const string Diag_ConnectionState = "Diag_ConnectionState";
    public const string Diag_ConnectionDisplay = "Diag_ConnectionDisplay";
    public const string Diag_ConfigurationRoot = "Diag_ConfigurationRoot";
    public const string Diag_ConfigurationPath = "Diag_ConfigurationPath";
    public const string Diag_ConfigurationId = "Diag_ConfigurationId";
    public const string Diag_ConfigurationVersion = "Diag_ConfigurationVersion";
    public const string Diag_LastUpdatedUtc = "Diag_LastUpdatedUtc";
    public const string Diag_CurrentUser = "Diag_CurrentUser";
    public const string Diag_Administrator = "Diag_Administrator";
    public const string Diag_PluginVersion = "Diag_PluginVersion";
    public const string Diag_RevitVersion = "Diag_RevitVersion";
    public const string Diag_LocalCache = "Diag_LocalCache";
    public const string Diag_Status = "Diag_Status";
    /// <summary>
    /// This key is grouped apart from the other two LogDetails_ keys; only its string value matters
    /// for lookup.
    /// </summary>
    public const string LogDetails_PolicySettingsUpdated = "LogDetails_PolicySettingsUpdated";
    /// <summary>
    /// The justification prompt has a title, a separate acknowledge-only title, and two Format
    /// keys, one for the minimum length and one for the character count.
    /// </summary>
    public const string Justify_Title = "Justify_Title";
    public const string Justify_AcknowledgeTitle = "Justify_AcknowledgeTitle";
    public const string Justify_MinLengthFormat = "Justify_MinLengthFormat";
    public const string Justify_CharCountFormat = "Justify_CharCountFormat";
    /// <summary>
    /// Each of the eight policies has a _Name key and a _Description key, and PolicyMsg_ below has
    /// a message for the same eight. The three sets list the policies in different orders, so a new
    /// policy needs an entry in each.
    /// </summary>
    public const string Policy_ExplodeCad_Name = "Policy_ExplodeCad_Name";
    public const string Policy_DeleteSharedParameter_Name = "Policy_DeleteSharedParameter_Name";
    public const string Policy_InPlaceFamilyCreation_Name = "Policy_InPlaceFamilyCreation_Name";
    public const string Policy_DimensionTextOverride_Name = "Policy_DimensionTextOverride_Name";
    public const string Policy_DeleteLevelsGrids_Name = "Policy_DeleteLevelsGrids_Name";
    public const string Policy_DeleteRvtCadLinks_Name = "Policy_DeleteRvtCadLinks_Name";
    public const string Policy_ImportCad_Name = "Policy_ImportCad_Name";
    public const string Policy_LoadFamilyApprovedPaths_Name = "Policy_LoadFamilyApprovedPaths_Name";
    public const string Policy_ExplodeCad_Description = "Policy_ExplodeCad_Description";
    public const string Policy_DeleteSharedParameter_Description = "Policy_DeleteSharedParameter_Description";
    public const string Policy_InPlaceFamilyCreation_Description = "Policy_InPlaceFamilyCreation_Description";
    public const string Policy_DimensionTextOverride_Description = "Policy_DimensionTextOverride_Description";
    public const string Policy_DeleteLevelsGrids_Description = "Policy_DeleteLevelsGrids_Description";
    public const string Policy_DeleteRvtCadLinks_Description = "Policy_DeleteRvtCadLinks_Description";
    public const string Policy_ImportCad_Description = "Policy_ImportCad_Description";
    public const string Policy_LoadFamilyApprovedPaths_Description = "Policy_LoadFamilyApprovedPaths_Description";
    /// <summary>
    /// There is one _Effect key for each PolicyMode member. Justify also has an AcknowledgeEffect
    /// variant, which parallels Justify_AcknowledgeTitle.
    /// </summary>
    public const string PolicyMode_Disabled_Effect = "PolicyMode_Disabled_Effect";
    public const string PolicyMode_Justify_Effect = "PolicyMode_Justify_Effect";
    public const string PolicyMode_Justify_AcknowledgeEffect = "PolicyMode_Justify_AcknowledgeEffect";
    public const string PolicyMode_StrictBlock_Effect = "PolicyMode_StrictBlock_Effect";
    /// <summary>
    /// Besides the eight per-policy messages, PolicyMsg_ has a shared title, GenericRestricted and
    /// UndoNotPossible.
    /// </summary>
    public const string PolicyMsg_ActionBlockedTitle = "PolicyMsg_ActionBlockedTitle";
    public const string PolicyMsg_DeleteSharedParameter = "PolicyMsg_DeleteSharedParameter";
    public const string PolicyMsg_DimensionTextOverride = "PolicyMsg_DimensionTextOverride";
    public const string PolicyMsg_InPlaceFamilyCreation = "PolicyMsg_InPlaceFamilyCreation";
    public const string PolicyMsg_ExplodeCad = "PolicyMsg_ExplodeCad";
    public const string PolicyMsg_DeleteLevelsGrids = "PolicyMsg_DeleteLevelsGrids";
    public const string PolicyMsg_DeleteRvtCadLinks = "PolicyMsg_DeleteRvtCadLinks";
    public const string PolicyMsg_ImportCad = "PolicyMsg_ImportCad";
    public const string PolicyMsg_LoadFamilyApprovedPaths = "PolicyMsg_LoadFamilyApprovedPaths";
    public const string PolicyMsg_GenericRestricted = "PolicyMsg_GenericRestricted";
    public const string PolicyMsg_UndoNotPossible = "PolicyMsg_UndoNotPossible";
    /// <summary>
    /// The not-configured startup dialog follows the Title, Instruction and Content shape used by
    /// other dialogs. The missing-executable case is a single message.
    /// </summary>
    public const string Startup_NotConfigured_Title = "Startup_NotConfigured_Title";
    public const string Startup_NotConfigured_Instruction = "Startup_NotConfigured_Instruction";
    public const string Startup_NotConfigured_Content = "Startup_NotConfigured_Content";
    public const string Startup_ExeNotFound_Message = "Startup_ExeNotFound_Message";
    /// <summary>
    /// Ten ConfigErr_ keys cover configuration failures. They range from network unavailability
    /// with or without a cache to a missing path or file, a read or reload conflict, format or id
    /// errors, denied write access, and an existing configuration.
    /// </summary>
    public const string ConfigErr_NetworkUnavailableUsingCache = "ConfigErr_NetworkUnavailableUsingCache";
    public const string ConfigErr_UnavailableNoCache = "ConfigErr_UnavailableNoCache";
    public const string ConfigErr_PathNotSet = "ConfigErr_PathNotSet";
    public const string ConfigErr_FileNotFound = "ConfigErr_FileNotFound";
    public const string ConfigErr_UnableReadCurrent = "ConfigErr_UnableReadCurrent";
    public const string ConfigErr_ConflictReload = "ConfigErr_ConflictReload";
    public const string ConfigErr_FormatInvalid = "ConfigErr_FormatInvalid";
    public const string ConfigErr_IdMissing = "ConfigErr_IdMissing";
    public const string ConfigErr_RuntimeWriteAccessDenied = "ConfigErr_RuntimeWriteAccessDenied";
    public const string ConfigErr_ConfigurationAlreadyExists = "ConfigErr_ConfigurationAlreadyExists";
    /// <summary>
    /// There are two Label and Tooltip pairs, one for the update-check option and one for the
    /// check-now action.
    /// </summary>
    public const string UpdateChecks_Label = "UpdateChecks_Label";
    public const string UpdateChecks_Tooltip = "UpdateChecks_Tooltip";
    public const string UpdateChecks_CheckNowLabel = "UpdateChecks_CheckNowLabel";
    public const string UpdateChecks_CheckNowTooltip = "UpdateChecks_CheckNowTooltip";
}
