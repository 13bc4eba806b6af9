/*
 * Supplies every caption, label and message of the Settings & History window as plain strings,
 * choosing Russian or English text from a russian flag that the caller passes on each call. No
 * method keeps state, so the same arguments always give the same string. Methods that take client
 * states or enum values translate the known cases and fall back to the raw id or the enum's name
 * for anything else, so an unrecognised value still shows as readable text.
 */
using System.Collections.Generic;

namespace Lormetra.Mcp.Connect
{
    /// <summary>
    /// Pure string provider for the Settings & History window. No WPF references.
    /// </summary>
    internal static class SettingsWindowTexts
    {
        public static string WindowTitle(bool russian) =>
            russian ? "Lormetra — Настройки и история" : "Lormetra — Settings & History";

        public static string SettingsTab(bool russian) =>
            russian ? "Настройки" : "Settings";

        public static string HistoryTab(bool russian) =>
            russian ? "История" : "History";

        public static string AgentModeSectionTitle(bool russian) =>
            russian ? "Режим агента" : "Agent Mode";

        /// <summary>
        /// The label states what the mode allows or refuses, not just On or Off, so the user sees
        /// the consequence of the toggle.
        /// </summary>
        public static string AgentModeStateLabel(bool on, bool russian) =>
            russian
                ? (on ? "Включён — ИИ-агент может работать с плагинами Lormetra" : "Выключен — вызовы ИИ-агента отклоняются")
                : (on ? "On — AI agent can work with Lormetra plugins" : "Off — AI agent calls are refused");

        /// <summary>
        /// The button names the action that would happen, which is the opposite of the current
        /// state: on = true gives "Turn Off".
        /// </summary>
        public static string ToggleButtonLabel(bool on, bool russian) =>
            russian ? (on ? "Выключить" : "Включить") : (on ? "Turn Off" : "Turn On");

        /// <summary>
        /// An empty list gets an explicit "none" text instead of a bare prefix; for ["A", "B"] the
        /// English result is "Active plugins: A, B".
        /// </summary>
        public static string PluginsLabel(IReadOnlyList<string> pluginNames, bool russian)
        {
            if (pluginNames.Count == 0)
                return russian ? "Активные плагины: не найдены" : "Active plugins: none";
            var joined = string.Join(", ", pluginNames);
            return russian ? "Активные плагины: " + joined : "Active plugins: " + joined;
        }

        public static string ClientsSectionTitle(bool russian) =>
            russian ? "ИИ-клиенты" : "AI Clients";

        public static string ClientsLoading(bool russian) =>
            russian ? "Проверка подключённых клиентов..." : "Checking installed clients...";

        public static string ReconnectButton(bool russian) =>
            russian ? "Переподключить" : "Reconnect";

        public static string RefreshButton(bool russian) =>
            russian ? "Обновить" : "Refresh";

        /// <summary>
        /// Product names are not translated, so there is no language flag; an unknown id is
        /// returned unchanged.
        /// </summary>
        public static string ClientDisplayName(string clientId)
        {
            switch (clientId)
            {
                case "claudeDesktop": return "Claude Desktop";
                case "claudeCode":    return "Claude Code";
                case "antigravity":   return "Antigravity";
                default:              return clientId;
            }
        }

        /// <summary>
        /// The Installed flag is checked first, so a client with Installed = false reads "Not
        /// installed" even if State says "registered".
        /// </summary>
        public static string ClientStateLabel(AiClientStatus client, bool russian)
        {
            if (!client.Installed || client.State == "notInstalled")
            {
                return russian ? "Не установлен" : "Not installed";
            }

            // An unrecognised state string falls through to the default arm and is shown as is.
            var stateText = client.State switch
            {
                "registered"      => russian ? "Подключён" : "Connected",
                "notRegistered"   => russian ? "Не подключён" : "Not connected",
                "registeredOther" => russian ? "Подключена другая копия" : "Another copy connected",
                "error"           => russian ? "Ошибка" : "Error",
                _                 => client.State,
            };

            // The running suffix is added only to the "registered" state; for example, "Connected
            // (running)".
            if (client.State == "registered" && client.ClientRunning)
            {
                return russian
                    ? $"{stateText} (работает)"
                    : $"{stateText} (running)";
            }

            // The error detail is appended untranslated, giving text such as "Error: <detail>"; a
            // blank detail leaves just "Error".
            if (client.State == "error" && !string.IsNullOrWhiteSpace(client.Error))
            {
                return $"{stateText}: {client.Error}";
            }

            return stateText;
        }

        public static string ToastsSectionTitle(bool russian) =>
            russian ? "Уведомления (Toast)" : "Notifications (Toast)";

        /// <summary>
        /// A mode outside the three listed arms, such as an integer cast to McpToastMode, is shown
        /// by ToString, which gives its digits.
        /// </summary>
        public static string ToastModeLabel(McpToastMode mode, bool russian)
        {
            return mode switch
            {
                McpToastMode.All        => russian ? "Все вызовы агента" : "All agent calls",
                McpToastMode.ErrorsOnly => russian ? "Только ошибки" : "Errors only",
                McpToastMode.Off        => russian ? "Выключены" : "Off",
                _                       => mode.ToString(),
            };
        }

        public static string ToastDurationLabel(bool russian) =>
            russian ? "Длительность показа (сек):" : "Display duration (sec):";

        public static string HistorySectionTitle(bool russian) =>
            russian ? "История и журналы" : "History & Logs";

        public static string HistoryEnabledLabel(bool russian) =>
            russian ? "Сохранять историю вызовов агента" : "Record agent call history";

        public static string HistoryScopeCaption(bool russian) =>
            russian ? "Показывать по умолчанию:" : "Default scope:";

        /// <summary>
        /// Full wording for the scope choice in Settings; HistoryScopeShortLabel maps the same
        /// values to briefer text.
        /// </summary>
        public static string HistoryScopeLabel(McpHistoryScope scope, bool russian)
        {
            return scope switch
            {
                McpHistoryScope.CurrentRevit => russian ? "Этот Revit" : "This Revit",
                McpHistoryScope.All          => russian ? "Все окна Revit" : "All Revit windows",
                _                            => scope.ToString(),
            };
        }

        public static string OpenLogsButton(bool russian) =>
            russian ? "Открыть папку журналов" : "Open logs folder";

        /// <summary>
        /// Same mapping as HistoryScopeLabel except that All becomes a single word, "All" or "Все".
        /// </summary>
        public static string HistoryScopeShortLabel(McpHistoryScope scope, bool russian)
        {
            return scope switch
            {
                McpHistoryScope.CurrentRevit => russian ? "Этот Revit" : "This Revit",
                McpHistoryScope.All          => russian ? "Все" : "All",
                _                            => scope.ToString(),
            };
        }

        public static string HistoryErrorsOnlyLabel(bool russian) =>
            russian ? "Только ошибки" : "Errors only";

        public static string HistorySearchPlaceholder(bool russian) =>
            russian ? "Поиск по инструменту, плагину или результату..." : "Search tool, plugin, or summary...";

        /// <summary>
        /// Column headers for the history list, one per method.
        /// </summary>
        public static string HistoryTimeColumn(bool russian) => russian ? "Время" : "Time";
        public static string HistoryPluginColumn(bool russian) => russian ? "Плагин" : "Plugin";
        public static string HistoryToolColumn(bool russian) => russian ? "Инструмент" : "Tool";
        public static string HistoryStatusColumn(bool russian) => russian ? "Статус" : "Status";
        public static string HistoryDurationColumn(bool russian) => russian ? "Длит." : "Duration";

        /// <summary>
        /// Equal counts show only the total; shown 3 of total 10 gives "Showing: 3 of 10", and 0 of
        /// 0 gives "Total: 0". Nothing checks that shown is at most total.
        /// </summary>
        public static string HistoryCountLabel(int shown, int total, bool russian)
        {
            if (shown == total) return russian ? $"Всего: {total}" : $"Total: {total}";
            return russian ? $"Показано: {shown} из {total}" : $"Showing: {shown} of {total}";
        }

        /// <summary>
        /// hasAnyInScope tells an empty result caused by the filters apart from having no recorded
        /// calls at all, and each case gets its own message.
        /// </summary>
        public static string HistoryEmptyLabel(bool hasAnyInScope, bool russian)
        {
            if (hasAnyInScope) return russian ? "По выбранным фильтрам ничего не найдено." : "No calls match the current filters.";
            return russian ? "Вызовов ИИ-агента пока нет." : "No AI agent calls recorded yet.";
        }

        public static string HistorySelectCallHint(bool russian) =>
            russian ? "Выберите вызов в списке, чтобы посмотреть подробности." : "Select a call in the list to inspect details.";

        public static string HistoryRecordingDisabledHint(bool russian) =>
            russian ? "Запись истории отключена в настройках." : "History recording is off in Settings.";

        public static string ClearHistoryButton(bool russian) =>
            russian ? "Очистить историю" : "Clear history";

        public static string CloseButton(bool russian) =>
            russian ? "Закрыть" : "Close";
    }
}
