/*
 * Holds string constants that callers pass as keys in place of literal UI text, grouped by screen
 * area: window chrome, ribbon tooltip, navigation, buttons, section labels, help pages, status-bar
 * and diagnostic lines, policy popups and configuration errors. Each value comes from nameof on
 * its own field, so the key is exactly the identifier; for example, Nav_Log holds "Nav_Log". C#
 * rejects two members with one name, so no two keys share a value. Trailing comments record the
 * order of the format arguments that the text behind a key expects, and callers must supply them
 * in that order.
 */
namespace Lormetra.ModelGuard.Core.Localization;

/// <summary>
/// Every member is a const field, so each key is a compile-time constant that the compiler copies
/// into any assembly referencing it. Renaming a field changes both the identifier and the string.
/// Any lookup data keyed by the old string then no longer matches, and assemblies built against the
/// old constant keep the old string until they are rebuilt.
/// </summary>
public static class UiStringKeys
{
    // Window chrome & sections
    public const string App_BrandName            = nameof(App_BrandName);
    /// <summary>
    /// The text takes two arguments, section at index 0 and brand at index 1. With a text such as
    /// "{0} - {1}", section "Log" and brand "X" give "Log - X". The placeholders may appear in any
    /// order in the text, as long as index 0 still means the section.
    /// </summary>
    public const string App_WindowTitleFormat    = nameof(App_WindowTitleFormat);   // {0}=section, {1}=brand
    public const string Dialog_DefaultTitle      = nameof(Dialog_DefaultTitle);     // default TaskDialog title

    // Ribbon tile tooltip
    public const string Ribbon_ToolTip_Connected    = nameof(Ribbon_ToolTip_Connected);    // {0}=version, {1}=remote time
    /// <summary>
    /// This key has the same argument shape as the connected tooltip, but its {1} is a local time
    /// rather than a remote one. The two keys must not be swapped just because their arguments line
    /// up.
    /// </summary>
    public const string Ribbon_ToolTip_Cached       = nameof(Ribbon_ToolTip_Cached);       // {0}=version, {1}=local time
    /// <summary>
    /// This key takes a single client GUID rather than the version and time pair that the two keys
    /// above expect.
    /// </summary>
    public const string Ribbon_ToolTip_SafeMode     = nameof(Ribbon_ToolTip_SafeMode);     // {0}=client GUID
    public const string Ribbon_ToolTip_NotConfigured= nameof(Ribbon_ToolTip_NotConfigured);
    public const string Ribbon_ToolTip_Fallback     = nameof(Ribbon_ToolTip_Fallback);

    // Navigation
    public const string Nav_HowToUse       = nameof(Nav_HowToUse);
    /// <summary>
    /// There is one key per navigation entry, eight in all. Overview, Rules, Policies,
    /// Administrators, Terminal, Log and Connection each have a matching group of keys further
    /// down, while HowToUse has none with its own prefix.
    /// </summary>
    public const string Nav_Overview       = nameof(Nav_Overview);
    public const string Nav_Rules          = nameof(Nav_Rules);
    public const string Nav_Policies       = nameof(Nav_Policies);
    public const string Nav_Administrators = nameof(Nav_Administrators);
    public const string Nav_Terminal       = nameof(Nav_Terminal);
    public const string Nav_Log            = nameof(Nav_Log);
    public const string Nav_Connection     = nameof(Nav_Connection);

    // Buttons
    public const string Button_Refresh               = nameof(Button_Refresh);
    public const string Button_CopyDiagnostics       = nameof(Button_CopyDiagnostics);
    public const string Button_SavePolicies          = nameof(Button_SavePolicies);
    public const string Button_ApplyPreset           = nameof(Button_ApplyPreset);
    public const string Button_SavePresetAs          = nameof(Button_SavePresetAs);
    public const string Button_DeletePreset          = nameof(Button_DeletePreset);
    public const string Button_SearchAd              = nameof(Button_SearchAd);
    public const string Button_Add                   = nameof(Button_Add);
    public const string Button_RemoveSelected        = nameof(Button_RemoveSelected);
    public const string Button_Browse                = nameof(Button_Browse);
    public const string Button_UpdateConnection      = nameof(Button_UpdateConnection);
    /// <summary>
    /// Cancel, Confirm, Continue, OK, Yes and No are kept apart from Common_Yes and Common_No. A
    /// button caption and a displayed yes/no value can therefore be worded differently without
    /// affecting each other.
    /// </summary>
    public const string Button_Cancel                = nameof(Button_Cancel);
    public const string Button_Confirm               = nameof(Button_Confirm);
    public const string Button_Continue              = nameof(Button_Continue);
    public const string Button_OK                    = nameof(Button_OK);
    public const string Button_Yes                   = nameof(Button_Yes);
    public const string Button_No                    = nameof(Button_No);

    // Overview
    public const string Overview_SectionStatus        = nameof(Overview_SectionStatus);
    /// <summary>
    /// Several Overview_Label keys cover the same fields as the Diag_ keys further down: root path,
    /// configuration id, version, last update, user, administrator, plugin, Revit and local cache.
    /// The Overview keys are bare labels, while each Diag_ key takes the value as {0}.
    /// </summary>
    public const string Overview_SectionConfiguration = nameof(Overview_SectionConfiguration);
    public const string Overview_SectionSession       = nameof(Overview_SectionSession);
    public const string Overview_LabelConnection      = nameof(Overview_LabelConnection);
    public const string Overview_LabelRootPath        = nameof(Overview_LabelRootPath);
    public const string Overview_LabelSettingsPath    = nameof(Overview_LabelSettingsPath);
    public const string Overview_LabelConfigurationId = nameof(Overview_LabelConfigurationId);
    public const string Overview_LabelVersion         = nameof(Overview_LabelVersion);
    public const string Overview_LabelLastUpdateUtc   = nameof(Overview_LabelLastUpdateUtc);
    public const string Overview_LabelUser            = nameof(Overview_LabelUser);
    public const string Overview_LabelAdministrator   = nameof(Overview_LabelAdministrator);
    public const string Overview_LabelPlugin          = nameof(Overview_LabelPlugin);
    public const string Overview_LabelRevit           = nameof(Overview_LabelRevit);
    public const string Overview_LabelLocalCache      = nameof(Overview_LabelLocalCache);

    // Common Yes/No values
    public const string Common_Yes = nameof(Common_Yes);
    public const string Common_No  = nameof(Common_No);

    // Rules
    public const string Rules_Intro = nameof(Rules_Intro);

    // Policies
    public const string Policies_Empty              = nameof(Policies_Empty);
    public const string Policies_EditLocked         = nameof(Policies_EditLocked);
    public const string Policies_PresetLabel        = nameof(Policies_PresetLabel);
    public const string Policies_ModeLabel          = nameof(Policies_ModeLabel);
    public const string Policies_NotificationMessage = nameof(Policies_NotificationMessage);
    public const string Policies_UseCustomNotification = nameof(Policies_UseCustomNotification);
    public const string Policies_RequireJustification  = nameof(Policies_RequireJustification);
    /// <summary>
    /// This is a setting caption with no argument note. Justify_MinLengthFormat further down is the
    /// minimum-length key that takes a count as {0}.
    /// </summary>
    public const string Policies_MinJustificationLength= nameof(Policies_MinJustificationLength);
    public const string Policies_ApprovedPathsLabel   = nameof(Policies_ApprovedPathsLabel);
    public const string Policies_ApprovedPathsHint    = nameof(Policies_ApprovedPathsHint);
    public const string Policies_AddApprovedPath      = nameof(Policies_AddApprovedPath);
    public const string Policies_RemoveApprovedPath   = nameof(Policies_RemoveApprovedPath);
    /// <summary>
    /// This key sits among the policy keys but uses the FolderPicker_ prefix, shared only with
    /// FolderPicker_SelectConfigRoot in the status group. A search by group prefix alone misses one
    /// of them.
    /// </summary>
    public const string FolderPicker_SelectApprovedFamilyPath = nameof(FolderPicker_SelectApprovedFamilyPath);
    /// <summary>
    /// Dialog keys come in Title, Instruction and Content parts. ApplyPreset, RemoveAdmin and the
    /// startup NotConfigured popup have all three, while SavePreset, OverwritePreset and
    /// DeletePreset have only a title and an instruction.
    /// </summary>
    public const string Dialog_ApplyPreset_Title        = nameof(Dialog_ApplyPreset_Title);
    public const string Dialog_ApplyPreset_Instruction  = nameof(Dialog_ApplyPreset_Instruction);
    public const string Dialog_ApplyPreset_Content      = nameof(Dialog_ApplyPreset_Content);
    public const string Dialog_SavePreset_Title         = nameof(Dialog_SavePreset_Title);
    public const string Dialog_SavePreset_Instruction   = nameof(Dialog_SavePreset_Instruction);
    public const string Dialog_OverwritePreset_Title    = nameof(Dialog_OverwritePreset_Title);
    public const string Dialog_OverwritePreset_Instruction = nameof(Dialog_OverwritePreset_Instruction);
    public const string Dialog_DeletePreset_Title       = nameof(Dialog_DeletePreset_Title);
    public const string Dialog_DeletePreset_Instruction = nameof(Dialog_DeletePreset_Instruction);
    /// <summary>
    /// Preset status keys form success and failure pairs: saved or unable to save, deleted or
    /// unable to delete. Applied and NameRequired have no failure counterpart.
    /// </summary>
    public const string Status_PresetApplied        = nameof(Status_PresetApplied);
    public const string Status_PresetSaved          = nameof(Status_PresetSaved);
    public const string Status_UnableSavePreset     = nameof(Status_UnableSavePreset);
    public const string Status_PresetDeleted        = nameof(Status_PresetDeleted);
    public const string Status_UnableDeletePreset   = nameof(Status_UnableDeletePreset);
    public const string Status_PresetNameRequired   = nameof(Status_PresetNameRequired);
    /// <summary>
    /// These two preset log keys have no argument note, unlike LogDetails_PolicySettingsUpdated
    /// further down, which takes the old and new revision.
    /// </summary>
    public const string LogDetails_PolicyPresetSaved   = nameof(LogDetails_PolicyPresetSaved);
    public const string LogDetails_PolicyPresetDeleted = nameof(LogDetails_PolicyPresetDeleted);

    // Administrators
    public const string Admin_SectionTitle           = nameof(Admin_SectionTitle);
    /// <summary>
    /// Each administrator input has a label key and a tooltip key, one pair for SearchAd and one
    /// for ManualEntry.
    /// </summary>
    public const string Admin_SearchAdLabel          = nameof(Admin_SearchAdLabel);
    public const string Admin_SearchAdTooltip        = nameof(Admin_SearchAdTooltip);
    public const string Admin_ManualEntryLabel       = nameof(Admin_ManualEntryLabel);
    public const string Admin_ManualEntryTooltip     = nameof(Admin_ManualEntryTooltip);

    // Terminal (column headers)
    public const string Terminal_Empty           = nameof(Terminal_Empty);
    /// <summary>
    /// Six column keys follow the empty-state key. User and Machine share their wording with
    /// Log_Col_ keys but are separate keys, so each table's headers can change independently.
    /// </summary>
    public const string Terminal_Col_User        = nameof(Terminal_Col_User);
    public const string Terminal_Col_Machine     = nameof(Terminal_Col_Machine);
    public const string Terminal_Col_Revit       = nameof(Terminal_Col_Revit);
    public const string Terminal_Col_Plugin      = nameof(Terminal_Col_Plugin);
    public const string Terminal_Col_LastActivityUtc = nameof(Terminal_Col_LastActivityUtc);
    public const string Terminal_Col_ConnectionState = nameof(Terminal_Col_ConnectionState);

    // Log
    public const string Log_SearchTooltip     = nameof(Log_SearchTooltip);
    public const string Log_Empty             = nameof(Log_Empty);
    /// <summary>
    /// There are eight log columns. The timestamp column carries the Utc suffix, as
    /// Terminal_Col_LastActivityUtc and Overview_LabelLastUpdateUtc do.
    /// </summary>
    public const string Log_Col_TimestampUtc      = nameof(Log_Col_TimestampUtc);
    public const string Log_Col_User              = nameof(Log_Col_User);
    public const string Log_Col_Machine           = nameof(Log_Col_Machine);
    public const string Log_Col_Policy            = nameof(Log_Col_Policy);
    public const string Log_Col_Mode              = nameof(Log_Col_Mode);
    public const string Log_Col_Result            = nameof(Log_Col_Result);
    public const string Log_Col_Justification     = nameof(Log_Col_Justification);
    public const string Log_Col_Details           = nameof(Log_Col_Details);

    // Connection
    public const string Connection_Intro             = nameof(Connection_Intro);
    public const string Connection_CurrentPathLabel  = nameof(Connection_CurrentPathLabel);

    // Help (user)
    public const string Help_User_WhatTitle            = nameof(Help_User_WhatTitle);
    /// <summary>
    /// Help keys mostly pair a Title with a Body. The exceptions are RulesIntro plus three mode
    /// keys under the Rules title, and FirstSetupIntro plus CreateNew and ConnectExisting under the
    /// first-setup title.
    /// </summary>
    public const string Help_User_WhatBody             = nameof(Help_User_WhatBody);
    public const string Help_User_OpenTitle            = nameof(Help_User_OpenTitle);
    public const string Help_User_OpenBody             = nameof(Help_User_OpenBody);
    public const string Help_User_OverviewTitle        = nameof(Help_User_OverviewTitle);
    public const string Help_User_OverviewBody         = nameof(Help_User_OverviewBody);
    public const string Help_User_RulesTitle           = nameof(Help_User_RulesTitle);
    public const string Help_User_RulesIntro           = nameof(Help_User_RulesIntro);
    /// <summary>
    /// The three modes named here (Disabled, Justify, StrictBlock) match the PolicyMode_ effect
    /// keys further down. Adding a mode means adding keys in both groups if they are to stay
    /// aligned.
    /// </summary>
    public const string Help_User_ModeDisabled         = nameof(Help_User_ModeDisabled);
    public const string Help_User_ModeJustify          = nameof(Help_User_ModeJustify);
    public const string Help_User_ModeStrictBlock      = nameof(Help_User_ModeStrictBlock);
    public const string Help_User_WhenTriggersTitle    = nameof(Help_User_WhenTriggersTitle);
    public const string Help_User_WhenTriggersBody     = nameof(Help_User_WhenTriggersBody);
    public const string Help_User_SomethingWrongTitle  = nameof(Help_User_SomethingWrongTitle);
    public const string Help_User_SomethingWrongBody   = nameof(Help_User_SomethingWrongBody);

    // Help (admin)
    public const string Help_Admin_RoleTitle           = nameof(Help_Admin_RoleTitle);
    public const string Help_Admin_RoleBody            = nameof(Help_Admin_RoleBody);
    public const string Help_Admin_FirstSetupTitle     = nameof(Help_Admin_FirstSetupTitle);
    public const string Help_Admin_FirstSetupIntro     = nameof(Help_Admin_FirstSetupIntro);
    public const string Help_Admin_CreateNew           = nameof(Help_Admin_CreateNew);
    public const string Help_Admin_ConnectExisting     = nameof(Help_Admin_ConnectExisting);
    public const string Help_Admin_ChangeConfigTitle   = nameof(Help_Admin_ChangeConfigTitle);
    public const string Help_Admin_ChangeConfigBody    = nameof(Help_Admin_ChangeConfigBody);
    public const string Help_Admin_PoliciesTitle       = nameof(Help_Admin_PoliciesTitle);
    public const string Help_Admin_PoliciesBody        = nameof(Help_Admin_PoliciesBody);
    public const string Help_Admin_AdminsTitle         = nameof(Help_Admin_AdminsTitle);
    public const string Help_Admin_AdminsBody          = nameof(Help_Admin_AdminsBody);
    public const string Help_Admin_TerminalTitle       = nameof(Help_Admin_TerminalTitle);
    public const string Help_Admin_TerminalBody        = nameof(Help_Admin_TerminalBody);
    public const string Help_Admin_LogTitle            = nameof(Help_Admin_LogTitle);
    public const string Help_Admin_LogBody             = nameof(Help_Admin_LogBody);
    public const string Help_Admin_OverviewTitle       = nameof(Help_Admin_OverviewTitle);
    public const string Help_Admin_OverviewBody        = nameof(Help_Admin_OverviewBody);
    public const string Help_Admin_OfflineTitle        = nameof(Help_Admin_OfflineTitle);
    public const string Help_Admin_OfflineBody         = nameof(Help_Admin_OfflineBody);
    public const string Help_Admin_NetworkFoldersTitle = nameof(Help_Admin_NetworkFoldersTitle);
    public const string Help_Admin_NetworkFoldersBody  = nameof(Help_Admin_NetworkFoldersBody);

    // Connection state
    public const string ConnState_Connected    = nameof(ConnState_Connected);
    /// <summary>
    /// There are four states but only three hints: no ConnHint_Connected exists, so the connected
    /// state has no hint text here. The same four states also have Ribbon_ToolTip_ keys, which add
    /// a fifth Fallback entry.
    /// </summary>
    public const string ConnState_Cached       = nameof(ConnState_Cached);
    public const string ConnState_SafeMode     = nameof(ConnState_SafeMode);
    public const string ConnState_NotConfigured= nameof(ConnState_NotConfigured);
    public const string ConnHint_Cached        = nameof(ConnHint_Cached);
    public const string ConnHint_SafeMode      = nameof(ConnHint_SafeMode);
    public const string ConnHint_NotConfigured = nameof(ConnHint_NotConfigured);

    // Status-bar messages
    public const string Status_Ready                          = nameof(Status_Ready);
    public const string Status_PoliciesSaved                  = nameof(Status_PoliciesSaved);          // {0}=new revision
    public const string Status_UnableSavePolicies             = nameof(Status_UnableSavePolicies);
    public const string Status_AdministratorAdded             = nameof(Status_AdministratorAdded);     // {0}=account
    public const string Status_UnableAddAdministrator         = nameof(Status_UnableAddAdministrator);
    public const string Dialog_RemoveAdmin_Title              = nameof(Dialog_RemoveAdmin_Title);
    public const string Dialog_RemoveAdmin_Instruction        = nameof(Dialog_RemoveAdmin_Instruction);
    /// <summary>
    /// Both arguments are themselves sentences, a data-loss warning followed by an active-admin
    /// notice. The caller has to build both pieces of text before formatting this key.
    /// </summary>
    public const string Dialog_RemoveAdmin_Content            = nameof(Dialog_RemoveAdmin_Content);    // {0}=data-loss warning, {1}=active-admin notice
    public const string Status_AdministratorRemoved           = nameof(Status_AdministratorRemoved);   // {0}=account
    public const string Status_UnableRemoveAdministrator      = nameof(Status_UnableRemoveAdministrator);
    public const string Status_InvalidConfigurationFile       = nameof(Status_InvalidConfigurationFile);    // {0}=error detail
    public const string Status_ConnectionPathUpdated          = nameof(Status_ConnectionPathUpdated);
    public const string Status_ConnectionSaveFailed           = nameof(Status_ConnectionSaveFailed);
    /// <summary>
    /// The account comes first and the reason second. Passing them the other way round would report
    /// the reason as the account name.
    /// </summary>
    public const string Status_InvalidAccountName             = nameof(Status_InvalidAccountName);          // {0}=account, {1}=reason
    public const string Status_CannotRemoveLastAdministrator  = nameof(Status_CannotRemoveLastAdministrator);
    public const string Status_AdUsersFound                   = nameof(Status_AdUsersFound);                // {0}=count
    public const string Status_AdUsersNotFound                = nameof(Status_AdUsersNotFound);
    /// <summary>
    /// This is the second FolderPicker_ key, listed among status messages although it is not one.
    /// </summary>
    public const string FolderPicker_SelectConfigRoot         = nameof(FolderPicker_SelectConfigRoot);
    public const string Status_SettingsNotFoundInFolder       = nameof(Status_SettingsNotFoundInFolder);
    public const string Status_ConfigFolderSelected           = nameof(Status_ConfigFolderSelected);
    public const string Status_DiagnosticsCopied              = nameof(Status_DiagnosticsCopied);
    /// <summary>
    /// Two keys cover an empty log: one with no argument for the unconfigured case, and one taking
    /// the log path. Status_LogEntriesCount below covers the non-empty case, with the count as {0}.
    /// </summary>
    public const string Status_LogNoEntriesUnconfigured       = nameof(Status_LogNoEntriesUnconfigured);
    public const string Status_LogNoEntriesWithPath           = nameof(Status_LogNoEntriesWithPath);        // {0}=log path
    public const string Status_LogEntriesCount                = nameof(Status_LogEntriesCount);              // {0}=count
    /// <summary>
    /// Each of the thirteen Diag_ keys, from connection state through status, takes exactly one
    /// argument according to its note.
    /// </summary>
    public const string Diag_ConnectionState                  = nameof(Diag_ConnectionState);          // {0}=state label
    public const string Diag_ConnectionDisplay                = nameof(Diag_ConnectionDisplay);        // {0}=display value
    public const string Diag_ConfigurationRoot                = nameof(Diag_ConfigurationRoot);        // {0}=root path
    public const string Diag_ConfigurationPath                = nameof(Diag_ConfigurationPath);        // {0}=file path
    public const string Diag_ConfigurationId                  = nameof(Diag_ConfigurationId);          // {0}=GUID
    public const string Diag_ConfigurationVersion             = nameof(Diag_ConfigurationVersion);     // {0}=version number
    public const string Diag_LastUpdatedUtc                   = nameof(Diag_LastUpdatedUtc);           // {0}=timestamp
    public const string Diag_CurrentUser                      = nameof(Diag_CurrentUser);              // {0}=account
    public const string Diag_Administrator                    = nameof(Diag_Administrator);            // {0}=Yes/No
    public const string Diag_PluginVersion                    = nameof(Diag_PluginVersion);            // {0}=version
    public const string Diag_RevitVersion                     = nameof(Diag_RevitVersion);             // {0}=version
    public const string Diag_LocalCache                       = nameof(Diag_LocalCache);               // {0}=path
    public const string Diag_Status                           = nameof(Diag_Status);                   // {0}=status message
    /// <summary>
    /// The old revision comes first. Status_PoliciesSaved above takes only the new one, so
    /// reporting one save through both keys needs different argument lists.
    /// </summary>
    public const string LogDetails_PolicySettingsUpdated      = nameof(LogDetails_PolicySettingsUpdated); // {0}=old rev, {1}=new rev

    // Justification dialog
    public const string Justify_Title              = nameof(Justify_Title);
    /// <summary>
    /// The acknowledge title shares its wording with PolicyMode_Justify_AcknowledgeEffect, not with
    /// PolicyMode_Justify_Effect.
    /// </summary>
    public const string Justify_AcknowledgeTitle   = nameof(Justify_AcknowledgeTitle);
    public const string Justify_MinLengthFormat    = nameof(Justify_MinLengthFormat);    // {0}=count
    public const string Justify_CharCountFormat    = nameof(Justify_CharCountFormat);    // {0}=count

    // Policy rule names (for Rules section)
    public const string Policy_ExplodeCad_Name              = nameof(Policy_ExplodeCad_Name);
    /// <summary>
    /// There are eight rules, each with a _Name key here, a _Description key below and a PolicyMsg_
    /// key. Adding a rule means adding one key to each of the three groups with the same middle
    /// part.
    /// </summary>
    public const string Policy_DeleteSharedParameter_Name   = nameof(Policy_DeleteSharedParameter_Name);
    public const string Policy_InPlaceFamilyCreation_Name   = nameof(Policy_InPlaceFamilyCreation_Name);
    public const string Policy_DimensionTextOverride_Name   = nameof(Policy_DimensionTextOverride_Name);
    public const string Policy_DeleteLevelsGrids_Name       = nameof(Policy_DeleteLevelsGrids_Name);
    public const string Policy_DeleteRvtCadLinks_Name       = nameof(Policy_DeleteRvtCadLinks_Name);
    public const string Policy_ImportCad_Name               = nameof(Policy_ImportCad_Name);
    public const string Policy_LoadFamilyApprovedPaths_Name = nameof(Policy_LoadFamilyApprovedPaths_Name);

    // Policy rule descriptions (for Rules section)
    public const string Policy_ExplodeCad_Description              = nameof(Policy_ExplodeCad_Description);
    public const string Policy_DeleteSharedParameter_Description   = nameof(Policy_DeleteSharedParameter_Description);
    public const string Policy_InPlaceFamilyCreation_Description   = nameof(Policy_InPlaceFamilyCreation_Description);
    public const string Policy_DimensionTextOverride_Description   = nameof(Policy_DimensionTextOverride_Description);
    public const string Policy_DeleteLevelsGrids_Description       = nameof(Policy_DeleteLevelsGrids_Description);
    public const string Policy_DeleteRvtCadLinks_Description       = nameof(Policy_DeleteRvtCadLinks_Description);
    public const string Policy_ImportCad_Description               = nameof(Policy_ImportCad_Description);
    public const string Policy_LoadFamilyApprovedPaths_Description = nameof(Policy_LoadFamilyApprovedPaths_Description);

    // Policy-mode effect labels
    public const string PolicyMode_Disabled_Effect            = nameof(PolicyMode_Disabled_Effect);
    public const string PolicyMode_Justify_Effect             = nameof(PolicyMode_Justify_Effect);
    public const string PolicyMode_Justify_AcknowledgeEffect  = nameof(PolicyMode_Justify_AcknowledgeEffect);
    public const string PolicyMode_StrictBlock_Effect         = nameof(PolicyMode_StrictBlock_Effect);

    // Policy enforcement popup
    public const string PolicyMsg_ActionBlockedTitle          = nameof(PolicyMsg_ActionBlockedTitle);
    /// <summary>
    /// Of the eight rule messages, four take one argument according to their notes: parameter
    /// names, dimension values, the ExplodeCad supplementary sentence and a source path. The other
    /// four take none.
    /// </summary>
    public const string PolicyMsg_DeleteSharedParameter       = nameof(PolicyMsg_DeleteSharedParameter);        // {0}=parameter names
    public const string PolicyMsg_DimensionTextOverride       = nameof(PolicyMsg_DimensionTextOverride);        // {0}=dimension values
    public const string PolicyMsg_InPlaceFamilyCreation       = nameof(PolicyMsg_InPlaceFamilyCreation);
    public const string PolicyMsg_ExplodeCad                  = nameof(PolicyMsg_ExplodeCad);                   // {0}=supplementary sentence
    public const string PolicyMsg_DeleteLevelsGrids           = nameof(PolicyMsg_DeleteLevelsGrids);
    public const string PolicyMsg_DeleteRvtCadLinks           = nameof(PolicyMsg_DeleteRvtCadLinks);
    public const string PolicyMsg_ImportCad                   = nameof(PolicyMsg_ImportCad);
    public const string PolicyMsg_LoadFamilyApprovedPaths     = nameof(PolicyMsg_LoadFamilyApprovedPaths);      // {0}=source path
    /// <summary>
    /// Unlike the rule-specific keys, this one takes the name of the operation as {0}.
    /// </summary>
    public const string PolicyMsg_GenericRestricted           = nameof(PolicyMsg_GenericRestricted);             // {0}=operation
    public const string PolicyMsg_UndoNotPossible             = nameof(PolicyMsg_UndoNotPossible);

    // Startup / editor-blocked popup
    public const string Startup_NotConfigured_Title       = nameof(Startup_NotConfigured_Title);
    public const string Startup_NotConfigured_Instruction = nameof(Startup_NotConfigured_Instruction);
    public const string Startup_NotConfigured_Content     = nameof(Startup_NotConfigured_Content);
    /// <summary>
    /// This is the only key in the startup group with an argument, the executable path.
    /// </summary>
    public const string Startup_ExeNotFound_Message       = nameof(Startup_ExeNotFound_Message);             // {0}=exe path

    // Raw technical error messages
    public const string ConfigErr_NetworkUnavailableUsingCache = nameof(ConfigErr_NetworkUnavailableUsingCache);
    /// <summary>
    /// Three of the ten ConfigErr_ keys take an argument: the missing file path, the conflicting
    /// revision, and the path of an existing configuration.
    /// </summary>
    public const string ConfigErr_UnavailableNoCache           = nameof(ConfigErr_UnavailableNoCache);
    public const string ConfigErr_PathNotSet                   = nameof(ConfigErr_PathNotSet);
    public const string ConfigErr_FileNotFound                 = nameof(ConfigErr_FileNotFound);               // {0}=path
    public const string ConfigErr_UnableReadCurrent            = nameof(ConfigErr_UnableReadCurrent);
    public const string ConfigErr_ConflictReload               = nameof(ConfigErr_ConflictReload);             // {0}=revision (diagnostics)
    public const string ConfigErr_FormatInvalid                = nameof(ConfigErr_FormatInvalid);
    public const string ConfigErr_IdMissing                    = nameof(ConfigErr_IdMissing);
    public const string ConfigErr_RuntimeWriteAccessDenied     = nameof(ConfigErr_RuntimeWriteAccessDenied);
    public const string ConfigErr_ConfigurationAlreadyExists   = nameof(ConfigErr_ConfigurationAlreadyExists); // {0}=path

    // Update checks
    public const string UpdateChecks_Label               = nameof(UpdateChecks_Label);
    /// <summary>
    /// The update-check keys pair a label with a tooltip, once for the setting itself and once for
    /// the check-now action.
    /// </summary>
    public const string UpdateChecks_Tooltip             = nameof(UpdateChecks_Tooltip);
    public const string UpdateChecks_CheckNowLabel       = nameof(UpdateChecks_CheckNowLabel);
    public const string UpdateChecks_CheckNowTooltip     = nameof(UpdateChecks_CheckNowTooltip);
}
