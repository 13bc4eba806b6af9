/*
 * Holds the interface text for two languages as two string-to-string tables, each mapping a stable
 * key such as Button_Refresh or ConnState_Cached to the text shown for it. Both tables are built
 * once, when the class is first used, by two private factory methods, and are exposed through
 * read-only properties. Callers pick the English or Russian table and look a key up in it. Values
 * that contain {0} or {1} are .NET composite format patterns, so the caller must supply arguments
 * for them. The two factory methods fill their tables group by group in the same order, and the
 * class keeps no other state.
 */
using System.Collections.Generic;

namespace Lormetra.ModelGuard.Core.Localization;

/// <summary>
/// Resource dictionaries for keyed UI strings (bilingual RU/EN).
/// </summary>
public static class UiStringCatalog
{
    /// <summary>
    /// Getter-only auto-property whose initializer calls CreateEnglish a single time during static
    /// initialization, so every caller shares the same instance. Static initializers run in textual
    /// order, so this table is built before Russian. The property is typed as IReadOnlyDictionary,
    /// which means callers see only lookup members and no Add, Remove or indexer setter through
    /// this type.
    /// </summary>
    public static IReadOnlyDictionary<string, string> English { get; } = CreateEnglish();
    /// <summary>
    /// Built once in the same way as English, right after it. The default Dictionary comparer is
    /// ordinal and case-sensitive, so Button_OK and button_ok are different keys. Reading a key
    /// that is absent through the indexer throws KeyNotFoundException, while TryGetValue returns
    /// false. Nothing in this class checks that this table and English hold the same keys, so a key
    /// added to only one table fails lookup only in the other language.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Russian { get; } = CreateRussian();

    private static Dictionary<string, string> CreateEnglish() =>
        new()
        {
            // Application / dialogs
            ["App_BrandName"] = "ModelGuard",
            ["App_WindowTitleFormat"] = "Lormetra ModelGuard {0}",
            ["Dialog_DefaultTitle"] = "Lormetra ModelGuard",

            // Ribbon tooltips
            ["Ribbon_ToolTip_Connected"] = "ModelGuard is connected and running.",
            ["Ribbon_ToolTip_Cached"] = "ModelGuard is using a local cached configuration.",
            ["Ribbon_ToolTip_SafeMode"] = "ModelGuard is in safe mode. Configuration is unavailable.",
            ["Ribbon_ToolTip_NotConfigured"] = "ModelGuard is not configured.",
            ["Ribbon_ToolTip_Fallback"] = "Lormetra ModelGuard",

            // Hub navigation
            ["Nav_HowToUse"] = "How to use",
            ["Nav_Overview"] = "Overview",
            ["Nav_Rules"] = "Rules",
            ["Nav_Policies"] = "Policies",
            ["Nav_Administrators"] = "Administrators",
            ["Nav_Terminal"] = "Clients",
            ["Nav_Log"] = "Log",
            ["Nav_Connection"] = "Connection",

            // Shared buttons
            ["Button_Refresh"] = "Refresh",
            ["Button_CopyDiagnostics"] = "Copy summary",
            ["Button_SavePolicies"] = "Save policies",
            ["Button_ApplyPreset"] = "Apply",
            ["Button_SavePresetAs"] = "Save as…",
            ["Button_DeletePreset"] = "Delete",
            ["Button_SearchAd"] = "Search directory",
            ["Button_Add"] = "Add",
            ["Button_RemoveSelected"] = "Remove selected",
            ["Button_Browse"] = "Browse folder...",
            ["Button_UpdateConnection"] = "Save path",
            ["Button_Cancel"] = "Cancel",
            ["Button_Confirm"] = "Confirm",
            ["Button_Continue"] = "Continue",
            ["Button_OK"] = "OK",
            ["Button_Yes"] = "Yes",
            ["Button_No"] = "No",

            // Overview page
            ["Overview_SectionStatus"] = "Status",
            ["Overview_SectionConfiguration"] = "Configuration",
            ["Overview_SectionSession"] = "Session",
            ["Overview_LabelConnection"] = "Connection",
            ["Overview_LabelRootPath"] = "Root path",
            ["Overview_LabelSettingsPath"] = "Settings path",
            ["Overview_LabelConfigurationId"] = "Configuration id",
            ["Overview_LabelVersion"] = "Version",
            ["Overview_LabelLastUpdateUtc"] = "Last update (UTC)",
            ["Overview_LabelUser"] = "User",
            ["Overview_LabelAdministrator"] = "Administrator",
            ["Overview_LabelPlugin"] = "Plugin",
            ["Overview_LabelRevit"] = "Revit",
            ["Overview_LabelLocalCache"] = "Local cache",
            ["Common_Yes"] = "Yes",
            ["Common_No"] = "No",

            // Rules page
            ["Rules_Intro"] = "These rules are set by your BIM manager. You cannot change them here.",

            // Policies page
            ["Policies_Empty"] = "No policies in configuration.",
            ["Policies_EditLocked"] =
                "Editing is unavailable while using a local cache or offline. Reconnect to save changes.",
            ["Policies_PresetLabel"] = "Preset:",
            ["Policies_ModeLabel"] = "Mode:",
            ["Policies_NotificationMessage"] = "Notification message",
            ["Policies_UseCustomNotification"] = "Custom notification",
            ["Policies_RequireJustification"] = "Require justification",
            ["Policies_MinJustificationLength"] = "Minimum justification length",
            ["Policies_ApprovedPathsLabel"] = "Approved folders",
            ["Policies_ApprovedPathsHint"] =
                "When the policy is on and this list is empty, every family load from a file is blocked.",
            ["Policies_AddApprovedPath"] = "Add folder",
            ["Policies_RemoveApprovedPath"] = "Remove",
            ["FolderPicker_SelectApprovedFamilyPath"] = "Select an approved family library folder",
            ["Dialog_ApplyPreset_Title"] = "Apply preset",
            ["Dialog_ApplyPreset_Instruction"] = "Replace the policy settings in the editor with preset '{0}'?",
            ["Dialog_ApplyPreset_Content"] =
                "Active policies on the network are not changed until you click Save policies.",
            ["Dialog_SavePreset_Title"] = "Save preset",
            ["Dialog_SavePreset_Instruction"] = "Enter a name for this policy preset:",
            ["Dialog_OverwritePreset_Title"] = "Overwrite preset",
            ["Dialog_OverwritePreset_Instruction"] = "A preset named '{0}' already exists. Overwrite it?",
            ["Dialog_DeletePreset_Title"] = "Delete preset",
            ["Dialog_DeletePreset_Instruction"] = "Delete preset '{0}'?",
            ["Status_PresetApplied"] = "Preset applied in the editor. Click Save policies to publish.",
            ["Status_PresetSaved"] = "Preset saved.",
            ["Status_UnableSavePreset"] = "Unable to save preset.",
            ["Status_PresetDeleted"] = "Preset deleted.",
            ["Status_UnableDeletePreset"] = "Unable to delete preset.",
            ["Status_PresetNameRequired"] = "Enter a preset name.",
            ["LogDetails_PolicyPresetSaved"] = "Policy preset saved.",
            ["LogDetails_PolicyPresetDeleted"] = "Policy preset deleted.",

            // Administrators page
            ["Admin_SectionTitle"] = "Administrators",
            ["Admin_SearchAdLabel"] = "Search Active Directory",
            ["Admin_SearchAdTooltip"] = "Type a username prefix to search Active Directory",
            ["Admin_ManualEntryLabel"] = "Manual entry (DOMAIN\\user)",
            ["Admin_ManualEntryTooltip"] = "DOMAIN\\username (manual entry or selected from search)",

            // Terminal page
            ["Terminal_Empty"] = "No active clients.",
            ["Terminal_Col_User"] = "User",
            ["Terminal_Col_Machine"] = "Machine",
            ["Terminal_Col_Revit"] = "Revit",
            ["Terminal_Col_Plugin"] = "Plugin",
            ["Terminal_Col_LastActivityUtc"] = "Last activity (UTC)",
            ["Terminal_Col_ConnectionState"] = "Connection state",

            // Log page
            ["Log_SearchTooltip"] = "Search user, policy, result, machine, mode…",
            ["Log_Empty"] = "No log entries.",
            ["Log_Col_TimestampUtc"] = "Timestamp (UTC)",
            ["Log_Col_User"] = "User",
            ["Log_Col_Machine"] = "Machine",
            ["Log_Col_Policy"] = "Policy",
            ["Log_Col_Mode"] = "Mode",
            ["Log_Col_Result"] = "Result",
            ["Log_Col_Justification"] = "Justification",
            ["Log_Col_Details"] = "Details",

            // Connection page
            ["Connection_Intro"] =
                "Select the shared configuration root folder. ModelGuard looks for Lormetra.ModelGuard.Settings.json in 01_Config_ReadOnly.",
            ["Connection_CurrentPathLabel"] = "Current settings path",

            // End-user help (non-admin)
            ["Help_User_WhatTitle"] = "What ModelGuard does",
            ["Help_User_WhatBody"] =
                "ModelGuard watches selected Revit actions and applies BIM rules set by your administrators. "
                + "Policies and the shared configuration path are managed only by administrators — you cannot change them from this hub.",
            ["Help_User_OpenTitle"] = "Open ModelGuard",
            ["Help_User_OpenBody"] =
                "Click the ModelGuard button on the Revit ribbon to open this hub. "
                + "A colored corner on the ribbon icon and the tooltip show whether the PC is connected to the shared configuration, using a local cache, or in Safe mode.",
            ["Help_User_OverviewTitle"] = "Overview",
            ["Help_User_OverviewBody"] =
                "Overview shows connection status, the configuration folder path, plugin and configuration versions, and whether "
                + "your Windows account is an administrator. If something looks wrong, use Refresh to reload status, "
                + "or Copy summary and send the text to an administrator.",
            ["Help_User_RulesTitle"] = "Rules",
            ["Help_User_RulesIntro"] =
                "Rules is a read-only list of active policies. Each policy shows its name, a short description, and the "
                + "mode your administrators chose. Modes mean the following for you:",
            ["Help_User_ModeDisabled"] = "• Disabled — the action is allowed without restriction",
            ["Help_User_ModeJustify"] =
                "• Justify — continue after acknowledging the message; the administrator may also require a written reason recorded in the shared log",
            ["Help_User_ModeStrictBlock"] = "• StrictBlock — the action is not allowed",
            ["Help_User_WhenTriggersTitle"] = "When a rule triggers",
            ["Help_User_WhenTriggersBody"] =
                "In Justify mode a dialog appears. Confirm (or enter a reason if required) to continue; Cancel means the "
                + "action does not complete. In StrictBlock mode the action is blocked and a clear message explains why. "
                + "You cannot override a block yourself — contact an administrator if you need a different policy.",
            ["Help_User_SomethingWrongTitle"] = "If something looks wrong",
            ["Help_User_SomethingWrongBody"] =
                "Open Overview and check the connection status and path. If the status is unexpected, use Copy summary "
                + "and contact a ModelGuard administrator. Regular users cannot change policies or connection settings.",

            // Administrator help (you are ModelGuard admin)
            ["Help_Admin_RoleTitle"] = "Your role",
            ["Help_Admin_RoleBody"] =
                "You are an administrator if your Windows account (DOMAIN\\user) is listed under Administrators. "
                + "There is no separate ModelGuard login — access follows your Windows identity. "
                + "Administrators can edit policies, manage the admin list, view Clients and Log, and change the connection path.",
            ["Help_Admin_FirstSetupTitle"] = "First-time setup",
            ["Help_Admin_FirstSetupIntro"] =
                "After install, run Lormetra.ModelGuard Initial Configuration. It is not in the Start menu: open "
                + "C:\\ProgramData\\Autodesk\\Revit\\Addins\\Lormetra.ModelGuard\\ and use the shortcut “Lormetra.ModelGuard Initial Configuration”, "
                + "or accept the prompt that Revit shows when this PC is not connected yet. "
                + "Then choose one of the options below (the Initial Configuration window is in English):",
            ["Help_Admin_CreateNew"] =
                "• Create new — pick an empty network folder for the shared configuration. The app creates 01_Config_ReadOnly and "
                + "02_Runtime_ReadWrite, writes the settings file, and makes your Windows account the first administrator. "
                + "Restart Revit afterward.",
            ["Help_Admin_ConnectExisting"] =
                "• Connect existing — pick a network folder that already contains a ModelGuard configuration "
                + "(with Lormetra.ModelGuard.Settings.json under 01_Config_ReadOnly). This PC is linked to that config. "
                + "Restart Revit afterward.",
            ["Help_Admin_ChangeConfigTitle"] = "Change which config this PC uses",
            ["Help_Admin_ChangeConfigBody"] =
                "For day-to-day path changes use Hub → Connection and select the shared configuration root folder. "
                + "Do not use Initial Configuration for routine reconnects — it is only for first-time create or connect on a PC.",
            ["Help_Admin_PoliciesTitle"] = "Policies",
            ["Help_Admin_PoliciesBody"] =
                "In Policies set each rule to Disabled, Justify, or StrictBlock. For Justify and StrictBlock you can enable "
                + "Custom notification and enter your own text (otherwise the built-in message is used). "
                + "For Justify, Require justification is on by default; turn it off to allow Continue after reading the message only. "
                + "Adjust minimum length when justification is required. "
                + "Use Preset to save the current modes and parameters under a name, Apply to load a saved set into the editor "
                + "(then Save policies to publish), or Delete to remove a preset. "
                + "Click Save policies: when status is Connected, other clients pick up changes without restarting Revit. "
                + "Review the effect of each mode before tightening restrictions.",
            ["Help_Admin_AdminsTitle"] = "Administrators",
            ["Help_Admin_AdminsBody"] =
                "In Administrators add or remove Windows accounts in DOMAIN\\user form. You can search Active Directory or type a name manually. "
                + "Keep at least one administrator so the configuration can still be managed.",
            ["Help_Admin_TerminalTitle"] = "Clients",
            ["Help_Admin_TerminalBody"] =
                "Clients shows workstations that recently reported activity: Windows user, machine name, Revit and plugin versions, and last heartbeat. "
                + "The list is read-only — use it to see who is connected and which versions are in use.",
            ["Help_Admin_LogTitle"] = "Log",
            ["Help_Admin_LogBody"] =
                "Log reads the shared CSV event file (policy triggers, justifications, and admin actions). "
                + "Use search and filters to find events by time, user, or policy. Everyone with write access to the runtime folder contributes to the same log.",
            ["Help_Admin_OverviewTitle"] = "Overview",
            ["Help_Admin_OverviewBody"] =
                "Overview summarizes connection health, local cache, and version information. Use Refresh after fixing network or path issues. "
                + "Use Copy summary when reporting a problem so support has path, status, and version details.",
            ["Help_Admin_OfflineTitle"] = "Offline and Safe mode",
            ["Help_Admin_OfflineBody"] =
                "If the network share is temporarily unavailable, ModelGuard can keep enforcing policies from the local cache (Cached). "
                + "If no configuration is available at all, Safe mode turns policies off so work is not blocked incorrectly — "
                + "open Connection and fix the path, then Refresh.",
            ["Help_Admin_NetworkFoldersTitle"] = "Network folders",
            ["Help_Admin_NetworkFoldersBody"] =
                "Under the shared root, 01_Config_ReadOnly holds settings (users need Read permission; administrators write through the plugin). "
                + "02_Runtime_ReadWrite holds the shared log and client heartbeats (every workstation needs NTFS 'Modify' permission). "
                + "Note: On the Windows network Share permissions, ensure user groups have 'Change' permission; if the Share itself is set to Read-only, Windows blocks writing to 02_Runtime_ReadWrite regardless of NTFS settings.",

            // Connection state labels
            ["ConnState_Connected"] = "Connected",
            ["ConnState_Cached"] = "Using local cache",
            ["ConnState_SafeMode"] = "Safe mode — configuration unavailable",
            ["ConnState_NotConfigured"] = "Not configured",

            // Connection hints
            ["ConnHint_Cached"] =
                "Network configuration is unavailable. Policies still apply from the local cache. Reconnect to edit settings.",
            ["ConnHint_SafeMode"] =
                "No configuration is available. Policies are not applied. Use Connection to select a shared configuration folder.",
            ["ConnHint_NotConfigured"] = "This computer is not connected to a shared configuration yet.",

            // Status messages
            ["Status_Ready"] = "Ready.",
            ["Status_PoliciesSaved"] = "Policies saved.",
            ["Status_UnableSavePolicies"] = "Unable to save policies.",
            ["Status_AdministratorAdded"] = "Administrator added.",
            ["Status_UnableAddAdministrator"] = "Unable to add administrator.",
            ["Dialog_RemoveAdmin_Title"] = "Remove administrator",
            ["Dialog_RemoveAdmin_Instruction"] = "Remove '{0}' from the administrators list?",
            ["Dialog_RemoveAdmin_Content"] =
                "This cannot be undone from this dialog. You can add the user again later.",
            ["Status_AdministratorRemoved"] = "Administrator removed.",
            ["Status_UnableRemoveAdministrator"] = "Unable to remove administrator.",
            ["Status_InvalidConfigurationFile"] = "Invalid configuration file.",
            ["Status_ConnectionPathUpdated"] = "Connection path updated.",
            ["Status_ConnectionSaveFailed"] = "Could not save the connection on this computer: {0}",
            ["Status_InvalidAccountName"] = "Enter the account as DOMAIN\\user or COMPUTER\\user.",
            ["Status_CannotRemoveLastAdministrator"] =
                "The last administrator cannot be removed: nobody could change the configuration after that.",
            ["Status_AdUsersFound"] = "Found {0} user(s).",
            ["Status_AdUsersNotFound"] =
                "No Active Directory users found for this prefix. Enter DOMAIN\\username manually below.",
            ["FolderPicker_SelectConfigRoot"] = "Select the shared configuration root folder",
            ["Status_SettingsNotFoundInFolder"] = "{0} was not found in '{1}'.",
            ["Status_ConfigFolderSelected"] = "Configuration folder selected. Click Save path to apply.",
            ["Status_DiagnosticsCopied"] = "Summary copied to clipboard.",
            ["Status_LogNoEntriesUnconfigured"] = "Log: no entries (path not configured).",
            ["Status_LogNoEntriesWithPath"] = "Log: no entries ({0}).",
            ["Status_LogEntriesCount"] = "Log: {0} entries (newest first).",

            // Diagnostics copy block
            ["Diag_ConnectionState"] = "Connection state: {0}",
            ["Diag_ConnectionDisplay"] = "Connection display: {0}",
            ["Diag_ConfigurationRoot"] = "Configuration root: {0}",
            ["Diag_ConfigurationPath"] = "Configuration path: {0}",
            ["Diag_ConfigurationId"] = "Configuration id: {0}",
            ["Diag_ConfigurationVersion"] = "Configuration version: {0}",
            ["Diag_LastUpdatedUtc"] = "Last updated UTC: {0}",
            ["Diag_CurrentUser"] = "Current user: {0}",
            ["Diag_Administrator"] = "Administrator: {0}",
            ["Diag_PluginVersion"] = "Plugin version: {0}",
            ["Diag_RevitVersion"] = "Revit version: {0}",
            ["Diag_LocalCache"] = "Local cache: {0}",
            ["Diag_Status"] = "Status: {0}",

            // Log details
            ["LogDetails_PolicySettingsUpdated"] = "Policy settings updated.",

            // Justify dialog
            ["Justify_Title"] = "Justification required",
            ["Justify_AcknowledgeTitle"] = "Please acknowledge",
            ["Justify_MinLengthFormat"] = "Minimum length: {0} characters",
            ["Justify_CharCountFormat"] = "{0} characters",

            // Policy branded names and descriptions (shown in Policies tab)
            ["Policy_ExplodeCad_Name"] = "Explode CAD",
            ["Policy_DeleteSharedParameter_Name"] = "Delete Shared Parameter",
            ["Policy_InPlaceFamilyCreation_Name"] = "In-Place Family Creation",
            ["Policy_DimensionTextOverride_Name"] = "Dimension Text Override",
            ["Policy_DeleteLevelsGrids_Name"] = "Delete Levels and Grids",
            ["Policy_DeleteRvtCadLinks_Name"] = "Delete RVT and CAD Links",
            ["Policy_ImportCad_Name"] = "Import CAD",
            ["Policy_LoadFamilyApprovedPaths_Name"] = "Load Family (Approved Paths)",
            ["Policy_ExplodeCad_Description"] =
                "Controls exploding imported CAD files to prevent primitive geometry proliferation.",
            ["Policy_DeleteSharedParameter_Description"] =
                "Controls deletion of shared project parameters that may break schedules and data.",
            ["Policy_InPlaceFamilyCreation_Description"] =
                "Controls creation of in-place families according to BIM standards.",
            ["Policy_DimensionTextOverride_Description"] =
                "Controls manual overrides of dimension text that may hide real values.",
            ["Policy_DeleteLevelsGrids_Description"] =
                "Controls deletion of levels and grids that can break views and project coordination.",
            ["Policy_DeleteRvtCadLinks_Description"] =
                "Controls deletion of RVT and CAD links that can break model coordination.",
            ["Policy_ImportCad_Description"] =
                "Controls embedding CAD into the model (Import CAD, copy/paste). Link CAD is not restricted.",
            ["Policy_LoadFamilyApprovedPaths_Description"] =
                "Controls loading families from file so only approved library folders are allowed. An empty folder list blocks all file loads.",

            // Policy mode effect labels (shown in UI)
            ["PolicyMode_Disabled_Effect"] = "Allowed without restriction",
            ["PolicyMode_Justify_Effect"] = "Allowed with confirmation",
            ["PolicyMode_Justify_AcknowledgeEffect"] = "Allowed after you acknowledge the message",
            ["PolicyMode_StrictBlock_Effect"] = "Not allowed",

            // Default policy notification bodies
            ["PolicyMsg_ActionBlockedTitle"] = "Action blocked",
            ["PolicyMsg_DeleteSharedParameter"] =
                "Deleting shared parameters can break schedules and project data.",
            ["PolicyMsg_DimensionTextOverride"] =
                "Manual dimension text override is restricted by your organization policy.",
            ["PolicyMsg_InPlaceFamilyCreation"] =
                "In-place family creation is restricted by your organization policy.",
            ["PolicyMsg_ExplodeCad"] =
                "Exploding imported CAD files is restricted by your organization policy.",
            ["PolicyMsg_DeleteLevelsGrids"] =
                "Deleting levels or grids can break views and project coordination.",
            ["PolicyMsg_DeleteRvtCadLinks"] =
                "Deleting RVT or CAD links can break model coordination.",
            ["PolicyMsg_ImportCad"] =
                "Importing CAD into the model is restricted by your organization policy. Use Link CAD instead.",
            ["PolicyMsg_LoadFamilyApprovedPaths"] =
                "Loading this family is restricted by your organization policy. Use a family from an approved library folder.",
            ["PolicyMsg_GenericRestricted"] = "This action is restricted by your organization policy.",
            ["PolicyMsg_UndoNotPossible"] =
                "ModelGuard could not undo this change automatically (the model is not in the active view, "
                + "or Revit does not allow Undo right now). Undo it with Ctrl+Z.",

            // Startup message boxes
            ["Startup_NotConfigured_Title"] = "Lormetra ModelGuard",
            ["Startup_NotConfigured_Instruction"] = "Lormetra ModelGuard is not configured yet.",
            ["Startup_NotConfigured_Content"] = "Launch Lormetra.ModelGuard Initial Configuration now?",
            ["Startup_ExeNotFound_Message"] =
                "Initial Configuration was not found. Install Lormetra ModelGuard or run setup manually.",

            // Schema configuration errors
            ["ConfigErr_NetworkUnavailableUsingCache"] = "Network configuration is unavailable. Using local cache.",
            ["ConfigErr_UnavailableNoCache"] = "Configuration is unavailable and no local cache exists.",
            ["ConfigErr_PathNotSet"] = "Configuration path is not set.",
            ["ConfigErr_FileNotFound"] = "Configuration file was not found.",
            ["ConfigErr_UnableReadCurrent"] = "Unable to read current configuration.",
            ["ConfigErr_ConflictReload"] = "Configuration was modified by another administrator. Reload and try again.",
            ["ConfigErr_FormatInvalid"] = "Configuration file format is invalid.",
            ["ConfigErr_IdMissing"] = "Configuration id is missing.",
            ["ConfigErr_RuntimeWriteAccessDenied"] =
                "Write access denied for folder '02_Runtime_ReadWrite'. Ensure the network Share permission is set to 'Change' (not Read-only) and the folder's NTFS Security permission is set to 'Modify'.",
            ["ConfigErr_ConfigurationAlreadyExists"] =
                "This folder already contains a ModelGuard configuration. Use 'Connect to existing configuration' or choose an empty folder.",

            // Plugin update checks
            ["UpdateChecks_Label"] = "Updates",
            ["UpdateChecks_Tooltip"] =
                "Check for new plugin versions: on Revit startup the plugin checks for updates on plugin-updates.example. "
                + "Only the plugin name and its version are sent. Applies from the next Revit start.",
            ["UpdateChecks_CheckNowLabel"] = "Check now",
            ["UpdateChecks_CheckNowTooltip"] = "Check for Lormetra plugin updates now.",
        };

    /// <summary>
    /// Mirrors CreateEnglish group by group under the same section comments, so a key added in one
    /// factory is easy to find and pair in the other. Some values stay the same as in English: the
    /// brand and dialog titles, "OK", "Revit", the Explode CAD and Import CAD policy names, and the
    /// mode names Disabled, Justify and StrictBlock inside the help texts. Placeholders keep their
    /// numbers, not their position in the sentence: Status_AdUsersFound with 3 gives "Найдено
    /// пользователей: 3.", with the count at the end. Status_SettingsNotFoundInFolder still needs
    /// exactly two arguments, {0} and {1}.
    /// </summary>
    private static Dictionary<string, string> CreateRussian() =>
        new()
        {
            // Application / dialogs
            ["App_BrandName"] = "ModelGuard",
            ["App_WindowTitleFormat"] = "Lormetra ModelGuard {0}",
            ["Dialog_DefaultTitle"] = "Lormetra ModelGuard",

            // Ribbon tooltips
            ["Ribbon_ToolTip_Connected"] = "ModelGuard подключён и работает.",
            ["Ribbon_ToolTip_Cached"] = "ModelGuard использует локальный кэш конфигурации.",
            ["Ribbon_ToolTip_SafeMode"] = "ModelGuard в безопасном режиме. Конфигурация недоступна.",
            ["Ribbon_ToolTip_NotConfigured"] = "ModelGuard не настроен.",
            ["Ribbon_ToolTip_Fallback"] = "Lormetra ModelGuard",

            // Hub navigation
            ["Nav_HowToUse"] = "Как пользоваться",
            ["Nav_Overview"] = "Обзор",
            ["Nav_Rules"] = "Правила",
            ["Nav_Policies"] = "Политики",
            ["Nav_Administrators"] = "Администраторы",
            ["Nav_Terminal"] = "Клиенты",
            ["Nav_Log"] = "Журнал",
            ["Nav_Connection"] = "Подключение",

            // Shared buttons
            ["Button_Refresh"] = "Обновить",
            ["Button_CopyDiagnostics"] = "Копировать сводку",
            ["Button_SavePolicies"] = "Сохранить политики",
            ["Button_ApplyPreset"] = "Применить",
            ["Button_SavePresetAs"] = "Сохранить как…",
            ["Button_DeletePreset"] = "Удалить",
            ["Button_SearchAd"] = "Найти в каталоге",
            ["Button_Add"] = "Добавить",
            ["Button_RemoveSelected"] = "Удалить выбранного",
            ["Button_Browse"] = "Выбрать папку...",
            ["Button_UpdateConnection"] = "Применить путь",
            ["Button_Cancel"] = "Отмена",
            ["Button_Confirm"] = "Подтвердить",
            ["Button_Continue"] = "Продолжить",
            ["Button_OK"] = "OK",
            ["Button_Yes"] = "Да",
            ["Button_No"] = "Нет",

            // Overview page
            ["Overview_SectionStatus"] = "Состояние",
            ["Overview_SectionConfiguration"] = "Конфигурация",
            ["Overview_SectionSession"] = "Сеанс",
            ["Overview_LabelConnection"] = "Подключение",
            ["Overview_LabelRootPath"] = "Корневой путь",
            ["Overview_LabelSettingsPath"] = "Путь к настройкам",
            ["Overview_LabelConfigurationId"] = "Id конфигурации",
            ["Overview_LabelVersion"] = "Версия",
            ["Overview_LabelLastUpdateUtc"] = "Последнее обновление (UTC)",
            ["Overview_LabelUser"] = "Пользователь",
            ["Overview_LabelAdministrator"] = "Администратор",
            ["Overview_LabelPlugin"] = "Плагин",
            ["Overview_LabelRevit"] = "Revit",
            ["Overview_LabelLocalCache"] = "Локальный кэш",
            ["Common_Yes"] = "Да",
            ["Common_No"] = "Нет",

            // Rules page
            ["Rules_Intro"] = "Эти правила задаёт ваш BIM-менеджер. Здесь их изменить нельзя.",

            // Policies page
            ["Policies_Empty"] = "В конфигурации нет политик.",
            ["Policies_EditLocked"] =
                "Редактирование недоступно при работе с локальным кэшем или офлайн. Подключитесь снова, чтобы сохранить изменения.",
            ["Policies_PresetLabel"] = "Пресет:",
            ["Policies_ModeLabel"] = "Режим:",
            ["Policies_NotificationMessage"] = "Текст уведомления",
            ["Policies_UseCustomNotification"] = "Своё уведомление",
            ["Policies_RequireJustification"] = "Требовать обоснование",
            ["Policies_MinJustificationLength"] = "Минимальная длина обоснования",
            ["Policies_ApprovedPathsLabel"] = "Разрешённые папки",
            ["Policies_ApprovedPathsHint"] =
                "Если политика включена и список пуст, любая загрузка семейства из файла запрещена.",
            ["Policies_AddApprovedPath"] = "Добавить папку",
            ["Policies_RemoveApprovedPath"] = "Удалить",
            ["FolderPicker_SelectApprovedFamilyPath"] = "Выберите разрешённую папку библиотеки семейств",
            ["Dialog_ApplyPreset_Title"] = "Применить пресет",
            ["Dialog_ApplyPreset_Instruction"] = "Заменить настройки политик в редакторе пресетом «{0}»?",
            ["Dialog_ApplyPreset_Content"] =
                "Активные политики в сети не изменятся, пока вы не нажмёте «Сохранить политики».",
            ["Dialog_SavePreset_Title"] = "Сохранить пресет",
            ["Dialog_SavePreset_Instruction"] = "Введите имя пресета политик:",
            ["Dialog_OverwritePreset_Title"] = "Перезаписать пресет",
            ["Dialog_OverwritePreset_Instruction"] = "Пресет «{0}» уже существует. Перезаписать?",
            ["Dialog_DeletePreset_Title"] = "Удалить пресет",
            ["Dialog_DeletePreset_Instruction"] = "Удалить пресет «{0}»?",
            ["Status_PresetApplied"] = "Пресет применён в редакторе. Нажмите «Сохранить политики», чтобы опубликовать.",
            ["Status_PresetSaved"] = "Пресет сохранён.",
            ["Status_UnableSavePreset"] = "Не удалось сохранить пресет.",
            ["Status_PresetDeleted"] = "Пресет удалён.",
            ["Status_UnableDeletePreset"] = "Не удалось удалить пресет.",
            ["Status_PresetNameRequired"] = "Введите имя пресета.",
            ["LogDetails_PolicyPresetSaved"] = "Пресет политик сохранён.",
            ["LogDetails_PolicyPresetDeleted"] = "Пресет политик удалён.",

            // Administrators page
            ["Admin_SectionTitle"] = "Администраторы",
            ["Admin_SearchAdLabel"] = "Поиск в Active Directory",
            ["Admin_SearchAdTooltip"] = "Введите префикс имени пользователя для поиска в Active Directory",
            ["Admin_ManualEntryLabel"] = "Ввод вручную (DOMAIN\\user)",
            ["Admin_ManualEntryTooltip"] = "DOMAIN\\username (вручную или из результатов поиска)",

            // Terminal page
            ["Terminal_Empty"] = "Нет активных клиентов.",
            ["Terminal_Col_User"] = "Пользователь",
            ["Terminal_Col_Machine"] = "Компьютер",
            ["Terminal_Col_Revit"] = "Revit",
            ["Terminal_Col_Plugin"] = "Плагин",
            ["Terminal_Col_LastActivityUtc"] = "Последняя активность (UTC)",
            ["Terminal_Col_ConnectionState"] = "Состояние подключения",

            // Log page
            ["Log_SearchTooltip"] = "Поиск: пользователь, политика, результат, компьютер, режим…",
            ["Log_Empty"] = "Записей в журнале нет.",
            ["Log_Col_TimestampUtc"] = "Время (UTC)",
            ["Log_Col_User"] = "Пользователь",
            ["Log_Col_Machine"] = "Компьютер",
            ["Log_Col_Policy"] = "Политика",
            ["Log_Col_Mode"] = "Режим",
            ["Log_Col_Result"] = "Результат",
            ["Log_Col_Justification"] = "Обоснование",
            ["Log_Col_Details"] = "Подробности",

            // Connection page
            ["Connection_Intro"] =
                "Выберите корневую папку общей конфигурации. ModelGuard ищет Lormetra.ModelGuard.Settings.json в 01_Config_ReadOnly.",
            ["Connection_CurrentPathLabel"] = "Текущий путь к настройкам",

            // End-user help (non-admin)
            ["Help_User_WhatTitle"] = "Что делает ModelGuard",
            ["Help_User_WhatBody"] =
                "ModelGuard отслеживает выбранные действия в Revit и применяет BIM-правила, заданные администраторами. "
                + "Политики и путь к общей конфигурации меняют только администраторы — из этого хаба обычный пользователь их изменить не может.",
            ["Help_User_OpenTitle"] = "Открыть ModelGuard",
            ["Help_User_OpenBody"] =
                "Нажмите кнопку ModelGuard на ленте Revit, чтобы открыть этот хаб. "
                + "Цветной уголок на значке ленты и подсказка показывают, подключен ли компьютер к общей конфигурации, используется ли локальный кэш или включён безопасный режим.",
            ["Help_User_OverviewTitle"] = "Обзор",
            ["Help_User_OverviewBody"] =
                "В разделе «Обзор» видно состояние подключения, путь к конфигурации, версии плагина и конфигурации, "
                + "а также являетесь ли вы администратором. Если что-то выглядит неправильно, нажмите «Обновить» или «Копировать сводку» "
                + "и передайте текст администратору.",
            ["Help_User_RulesTitle"] = "Правила",
            ["Help_User_RulesIntro"] =
                "«Правила» — список политик только для просмотра. У каждой политики есть название, краткое описание и режим, выбранный администраторами. "
                + "Для вас режимы означают следующее:",
            ["Help_User_ModeDisabled"] = "• Disabled — действие разрешено без ограничений",
            ["Help_User_ModeJustify"] =
                "• Justify — продолжение после подтверждения сообщения; администратор может также требовать письменную причину, которая записывается в общий журнал",
            ["Help_User_ModeStrictBlock"] = "• StrictBlock — действие запрещено",
            ["Help_User_WhenTriggersTitle"] = "Когда срабатывает правило",
            ["Help_User_WhenTriggersBody"] =
                "В режиме Justify появляется диалог. Подтвердите (или укажите причину, если она обязательна), чтобы продолжить; "
                + "«Отмена» означает, что действие не выполняется. В режиме StrictBlock действие блокируется, и показывается понятное сообщение. "
                + "Самостоятельно обойти блокировку нельзя — обратитесь к администратору, если нужен другой режим политики.",
            ["Help_User_SomethingWrongTitle"] = "Если что-то не так",
            ["Help_User_SomethingWrongBody"] =
                "Откройте «Обзор» и проверьте состояние подключения и путь. Если статус неожиданный, скопируйте сводку "
                + "и обратитесь к администратору ModelGuard. Обычный пользователь не может менять политики или настройки подключения.",

            // Administrator help (you are ModelGuard admin)
            ["Help_Admin_RoleTitle"] = "Ваша роль",
            ["Help_Admin_RoleBody"] =
                "Вы администратор, если учётная запись Windows (DOMAIN\\user) есть в списке «Администраторы». Отдельный логин ModelGuard не нужен — доступ определяется учётной записью Windows. "
                + "Администраторы могут менять политики, список администраторов, смотреть «Клиенты» и «Журнал», а также менять путь подключения.",
            ["Help_Admin_FirstSetupTitle"] = "Первичная настройка",
            ["Help_Admin_FirstSetupIntro"] =
                "После установки запустите Lormetra.ModelGuard Initial Configuration. Его нет в меню «Пуск»: откройте папку "
                + "C:\\ProgramData\\Autodesk\\Revit\\Addins\\Lormetra.ModelGuard\\ и ярлык «Lormetra.ModelGuard Initial Configuration», либо согласитесь на запуск из диалога Revit, если подключение на этом ПК ещё не настроено. "
                + "Дальше выберите один из вариантов (окно Initial Configuration на английском):",
            ["Help_Admin_CreateNew"] =
                "• Create new (создать новую) — выберите пустую сетевую папку для общей конфигурации. "
                + "Приложение создаст 01_Config_ReadOnly и 02_Runtime_ReadWrite, запишет файл настроек и назначит вашу учётную запись Windows первым администратором. "
                + "После этого перезапустите Revit.",
            ["Help_Admin_ConnectExisting"] =
                "• Connect existing (подключить существующую) — выберите сетевую папку, где уже есть конфигурация ModelGuard (файл Lormetra.ModelGuard.Settings.json в 01_Config_ReadOnly). "
                + "Этот ПК будет связан с этой конфигурацией. После этого перезапустите Revit.",
            ["Help_Admin_ChangeConfigTitle"] = "Смена конфигурации на этом ПК",
            ["Help_Admin_ChangeConfigBody"] =
                "Для повседневной смены пути используйте хаб → «Подключение» и укажите корневую папку общей конфигурации. "
                + "Initial Configuration не нужен для обычного переподключения — он только для первичного создания или подключения на компьютере.",
            ["Help_Admin_PoliciesTitle"] = "Политики",
            ["Help_Admin_PoliciesBody"] =
                "В разделе «Политики» задайте для каждого правила Disabled, Justify или StrictBlock. Для Justify и StrictBlock можно включить «Своё уведомление» и ввести свой текст (иначе используется стандартное сообщение). "
                + "Для Justify галочка «Требовать обоснование» включена по умолчанию; снимите её, чтобы разрешить продолжение только после прочтения сообщения. Минимальную длину настраивайте, когда обоснование обязательно. "
                + "Через «Пресет» можно сохранить текущие режимы и параметры под именем, «Применить» — подставить сохранённый набор в редактор (затем «Сохранить политики»), «Удалить» — убрать пресет. "
                + "Нажмите «Сохранить политики»: при состоянии «Подключено» другие клиенты получают изменения без перезапуска Revit. Перед ужесточением ограничений проверьте, как режим влияет на работу пользователей.",
            ["Help_Admin_AdminsTitle"] = "Администраторы",
            ["Help_Admin_AdminsBody"] =
                "В разделе «Администраторы» добавляйте и удаляйте учётные записи Windows в формате DOMAIN\\user. Можно искать в Active Directory или ввести имя вручную. "
                + "Оставьте хотя бы одного администратора, иначе конфигурацией нельзя будет управлять.",
            ["Help_Admin_TerminalTitle"] = "Клиенты",
            ["Help_Admin_TerminalBody"] =
                "«Клиенты» показывает рабочие станции с недавней активностью: пользователь Windows, имя компьютера, версии Revit и плагина, время последнего heartbeat. "
                + "Список только для просмотра — по нему видно, кто подключён и какие версии используются.",
            ["Help_Admin_LogTitle"] = "Журнал",
            ["Help_Admin_LogBody"] =
                "«Журнал» читает общий CSV-файл событий (срабатывания политик, обоснования и действия администраторов). "
                + "Используйте поиск и фильтры по времени, пользователю или политике. Все рабочие станции с правом записи в runtime-папку пишут в один и тот же журнал.",
            ["Help_Admin_OverviewTitle"] = "Обзор",
            ["Help_Admin_OverviewBody"] =
                "«Обзор» показывает состояние подключения, локальный кэш и сведения о версиях. "
                + "После исправления сети или пути нажмите «Обновить». При обращении в поддержку используйте «Копировать сводку», чтобы передать путь, статус и версии.",
            ["Help_Admin_OfflineTitle"] = "Офлайн и Safe mode",
            ["Help_Admin_OfflineBody"] =
                "Если сетевая папка временно недоступна, ModelGuard может продолжать применять политики из локального кэша. "
                + "Если конфигурации нет совсем, включается безопасный режим (Safe mode): политики отключаются, чтобы работа не блокировалась ошибочно — "
                + "откройте «Подключение», исправьте путь и нажмите «Обновить».",
            ["Help_Admin_NetworkFoldersTitle"] = "Сетевые папки",
            ["Help_Admin_NetworkFoldersBody"] =
                "В корне общей конфигурации папка 01_Config_ReadOnly хранит настройки (пользователям нужно чтение; администраторы пишут через плагин). "
                + "02_Runtime_ReadWrite — общий журнал и heartbeat клиентов (на каждой рабочей станции нужны права NTFS «Изменение» / Modify). Обратите внимание: на уровне сетевого доступа (Share permissions) у группы пользователей должно быть право «Изменение» (Change); если на саму сетевую папку стоит «Только чтение», Windows заблокирует запись в 02_Runtime_ReadWrite независимо от настроек NTFS.",

            // Connection state labels
            ["ConnState_Connected"] = "Подключено",
            ["ConnState_Cached"] = "Локальный кэш",
            ["ConnState_SafeMode"] = "Безопасный режим — конфигурация недоступна",
            ["ConnState_NotConfigured"] = "Не настроено",

            // Connection hints
            ["ConnHint_Cached"] =
                "Сетевая конфигурация недоступна. Политики применяются из локального кэша. Подключитесь снова, чтобы редактировать настройки.",
            ["ConnHint_SafeMode"] =
                "Конфигурация недоступна. Политики не применяются. В разделе «Подключение» выберите папку общей конфигурации.",
            ["ConnHint_NotConfigured"] = "Этот компьютер ещё не подключён к общей конфигурации.",

            // Status messages
            ["Status_Ready"] = "Готово.",
            ["Status_PoliciesSaved"] = "Политики сохранены.",
            ["Status_UnableSavePolicies"] = "Не удалось сохранить политики.",
            ["Status_AdministratorAdded"] = "Администратор добавлен.",
            ["Status_UnableAddAdministrator"] = "Не удалось добавить администратора.",
            ["Dialog_RemoveAdmin_Title"] = "Удаление администратора",
            ["Dialog_RemoveAdmin_Instruction"] = "Удалить «{0}» из списка администраторов?",
            ["Dialog_RemoveAdmin_Content"] =
                "Это действие нельзя отменить из этого диалога. Пользователя можно добавить снова позже.",
            ["Status_AdministratorRemoved"] = "Администратор удалён.",
            ["Status_UnableRemoveAdministrator"] = "Не удалось удалить администратора.",
            ["Status_InvalidConfigurationFile"] = "Некорректный файл конфигурации.",
            ["Status_ConnectionPathUpdated"] = "Путь подключения обновлён.",
            ["Status_ConnectionSaveFailed"] = "Не удалось сохранить подключение на этом компьютере: {0}",
            ["Status_InvalidAccountName"] = "Введите учётную запись в виде DOMAIN\\user или COMPUTER\\user.",
            ["Status_CannotRemoveLastAdministrator"] =
                "Нельзя удалить последнего администратора: после этого никто не сможет изменить конфигурацию.",
            ["Status_AdUsersFound"] = "Найдено пользователей: {0}.",
            ["Status_AdUsersNotFound"] =
                "Пользователи Active Directory по этому префиксу не найдены. Введите DOMAIN\\username вручную ниже.",
            ["FolderPicker_SelectConfigRoot"] = "Выберите корневую папку общей конфигурации",
            ["Status_SettingsNotFoundInFolder"] = "{0} не найден в «{1}».",
            ["Status_ConfigFolderSelected"] = "Папка конфигурации выбрана. Нажмите «Применить путь», чтобы применить.",
            ["Status_DiagnosticsCopied"] = "Сводка скопирована в буфер обмена.",
            ["Status_LogNoEntriesUnconfigured"] = "Журнал: нет записей (путь не настроен).",
            ["Status_LogNoEntriesWithPath"] = "Журнал: нет записей ({0}).",
            ["Status_LogEntriesCount"] = "Журнал: записей {0} (сначала новые).",

            // Diagnostics copy block
            ["Diag_ConnectionState"] = "Состояние подключения: {0}",
            ["Diag_ConnectionDisplay"] = "Отображение подключения: {0}",
            ["Diag_ConfigurationRoot"] = "Корень конфигурации: {0}",
            ["Diag_ConfigurationPath"] = "Путь конфигурации: {0}",
            ["Diag_ConfigurationId"] = "Id конфигурации: {0}",
            ["Diag_ConfigurationVersion"] = "Версия конфигурации: {0}",
            ["Diag_LastUpdatedUtc"] = "Последнее обновление UTC: {0}",
            ["Diag_CurrentUser"] = "Текущий пользователь: {0}",
            ["Diag_Administrator"] = "Администратор: {0}",
            ["Diag_PluginVersion"] = "Версия плагина: {0}",
            ["Diag_RevitVersion"] = "Версия Revit: {0}",
            ["Diag_LocalCache"] = "Локальный кэш: {0}",
            ["Diag_Status"] = "Статус: {0}",

            // Log details
            ["LogDetails_PolicySettingsUpdated"] = "Настройки политик обновлены.",

            // Justify dialog
            ["Justify_Title"] = "Требуется обоснование",
            ["Justify_AcknowledgeTitle"] = "Подтвердите",
            ["Justify_MinLengthFormat"] = "Минимальная длина: {0} символов",
            ["Justify_CharCountFormat"] = "Символов: {0}",

            // Policy branded names and descriptions (shown in Policies tab)
            ["Policy_ExplodeCad_Name"] = "Explode CAD",
            ["Policy_DeleteSharedParameter_Name"] = "Удаление общего параметра",
            ["Policy_InPlaceFamilyCreation_Name"] = "Создание семейства на месте",
            ["Policy_DimensionTextOverride_Name"] = "Переопределение текста размера",
            ["Policy_DeleteLevelsGrids_Name"] = "Удаление уровней и осей",
            ["Policy_DeleteRvtCadLinks_Name"] = "Удаление ссылок RVT и CAD",
            ["Policy_ImportCad_Name"] = "Import CAD",
            ["Policy_LoadFamilyApprovedPaths_Name"] = "Загрузка семейств (разрешённые пути)",
            ["Policy_ExplodeCad_Description"] =
                "Контролирует разбор импортированных CAD-файлов, чтобы не размножалась примитивная геометрия.",
            ["Policy_DeleteSharedParameter_Description"] =
                "Контролирует удаление общих параметров проекта, которые могут сломать спецификации и данные.",
            ["Policy_InPlaceFamilyCreation_Description"] =
                "Контролирует создание семейств на месте в соответствии со стандартами BIM.",
            ["Policy_DimensionTextOverride_Description"] =
                "Контролирует ручное переопределение текста размеров, которое может скрывать реальные значения.",
            ["Policy_DeleteLevelsGrids_Description"] =
                "Контролирует удаление уровней и осей, которое может сломать виды и координацию проекта.",
            ["Policy_DeleteRvtCadLinks_Description"] =
                "Контролирует удаление ссылок RVT и CAD, которое может нарушить координацию модели.",
            ["Policy_ImportCad_Description"] =
                "Контролирует встраивание CAD в модель (Import CAD, копирование/вставка). Link CAD не ограничивается.",
            ["Policy_LoadFamilyApprovedPaths_Description"] =
                "Контролирует загрузку семейств из файла: разрешены только утверждённые папки библиотек. Пустой список папок запрещает все загрузки из файла.",

            // Policy mode effect labels (shown in UI)
            ["PolicyMode_Disabled_Effect"] = "Разрешено без ограничений",
            ["PolicyMode_Justify_Effect"] = "Разрешено с подтверждением",
            ["PolicyMode_Justify_AcknowledgeEffect"] = "Разрешено после подтверждения сообщения",
            ["PolicyMode_StrictBlock_Effect"] = "Запрещено",

            // Default policy notification bodies
            ["PolicyMsg_ActionBlockedTitle"] = "Действие заблокировано",
            ["PolicyMsg_DeleteSharedParameter"] =
                "Удаление общих параметров может сломать спецификации и данные проекта.",
            ["PolicyMsg_DimensionTextOverride"] =
                "Ручное переопределение текста размера ограничено политикой организации.",
            ["PolicyMsg_InPlaceFamilyCreation"] =
                "Создание семейства на месте ограничено политикой организации.",
            ["PolicyMsg_ExplodeCad"] =
                "Разбор импортированных CAD-файлов ограничен политикой организации.",
            ["PolicyMsg_DeleteLevelsGrids"] =
                "Удаление уровней или осей может сломать виды и координацию проекта.",
            ["PolicyMsg_DeleteRvtCadLinks"] =
                "Удаление ссылок RVT или CAD может нарушить координацию модели.",
            ["PolicyMsg_ImportCad"] =
                "Импорт CAD в модель ограничен политикой организации. Используйте Link CAD.",
            ["PolicyMsg_LoadFamilyApprovedPaths"] =
                "Загрузка этого семейства ограничена политикой организации. Используйте семейство из утверждённой папки библиотеки.",
            ["PolicyMsg_GenericRestricted"] = "Это действие ограничено политикой организации.",
            ["PolicyMsg_UndoNotPossible"] =
                "ModelGuard не смог автоматически отменить это изменение (модель не на активном виде или Revit сейчас не разрешает отмену). Отмените его через Ctrl+Z.",

            // Startup message boxes
            ["Startup_NotConfigured_Title"] = "Lormetra ModelGuard",
            ["Startup_NotConfigured_Instruction"] = "Lormetra ModelGuard ещё не настроен.",
            ["Startup_NotConfigured_Content"] = "Запустить Lormetra.ModelGuard Initial Configuration сейчас?",
            ["Startup_ExeNotFound_Message"] =
                "Initial Configuration не найден. Установите Lormetra ModelGuard или запустите настройку вручную.",

            // Schema configuration errors
            ["ConfigErr_NetworkUnavailableUsingCache"] = "Сетевая конфигурация недоступна. Используется локальный кэш.",
            ["ConfigErr_UnavailableNoCache"] = "Конфигурация недоступна, локальный кэш отсутствует.",
            ["ConfigErr_PathNotSet"] = "Путь к конфигурации не задан.",
            ["ConfigErr_FileNotFound"] = "Файл конфигурации не найден.",
            ["ConfigErr_UnableReadCurrent"] = "Не удалось прочитать текущую конфигурацию.",
            ["ConfigErr_ConflictReload"] = "Конфигурацию изменил другой администратор. Обновите и попробуйте снова.",
            ["ConfigErr_FormatInvalid"] = "Некорректный формат файла конфигурации.",
            ["ConfigErr_IdMissing"] = "Отсутствует идентификатор конфигурации.",
            ["ConfigErr_RuntimeWriteAccessDenied"] =
                "Отказано в доступе на запись в папку «02_Runtime_ReadWrite». Убедитесь, что на сетевой ресурс (Share) выдано право «Изменение» (Change, а не «Только чтение»), а на вкладке «Безопасность» (NTFS) для папки — право «Изменение» (Modify).",
            ["ConfigErr_ConfigurationAlreadyExists"] =
                "В этой папке уже есть конфигурация ModelGuard. Используйте «Подключиться к существующей конфигурации» или выберите пустую папку.",

            // Plugin update checks
            ["UpdateChecks_Label"] = "Обновления",
            ["UpdateChecks_Tooltip"] =
                "Проверять новые версии плагина: при запуске Revit проверяется наличие обновлений на plugin-updates.example. "
                + "Передаются только название плагина и его версия. Действует со следующего запуска Revit.",
            ["UpdateChecks_CheckNowLabel"] = "Проверить",
            ["UpdateChecks_CheckNowTooltip"] = "Проверить обновления плагинов Lormetra прямо сейчас.",
        };
}
