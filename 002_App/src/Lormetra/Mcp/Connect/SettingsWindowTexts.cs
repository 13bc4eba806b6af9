/*
 * Supplies the visible texts of a settings and history window, in Russian when the russian flag is
 * true and in English otherwise. Most members are a fixed pair of strings. A few build their text
 * from state: agent mode, plugin list, AI client status, toast and history scope choices, history
 * counts and the empty-list message. Client ids and state codes are matched as exact,
 * case-sensitive strings. Unknown ones fall through to the raw value, and unknown enum values fall
 * through to their ToString name. The class holds no state, so the same arguments always give the
 * same text.
 */
using System.Collections.Generic;

namespace Lormetra.Mcp.Connect
{
    internal static class SettingsWindowTexts
    {
        public static string WindowTitle(bool russian)
            => russian ? "Lormetra — Настройки и история" : "Lormetra — Settings & History";

        public static string SettingsTab(bool russian) => russian ? "Настройки" : "Settings";
        public static string HistoryTab(bool russian) => russian ? "История" : "History";

        public static string AgentModeSectionTitle(bool russian) => russian ? "Режим агента" : "Agent Mode";

        /// <summary>
        /// The on flag selects between the text saying the agent may work with plugins and the text
        /// saying its calls are refused.
        /// </summary>
        public static string AgentModeStateLabel(bool on, bool russian)
            => russian
                ? (on ? "Включён — ИИ-агент может работать с плагинами Lormetra" : "Выключен — вызовы ИИ-агента отклоняются")
                : (on ? "On — AI agent can work with Lormetra plugins" : "Off — AI agent calls are refused");

        /// <summary>
        /// The button names the action that flips the current state, so when the mode is on it
        /// offers to turn it off.
        /// </summary>
        public static string ToggleButtonLabel(bool on, bool russian)
            => russian ? (on ? "Выключить" : "Включить") : (on ? "Turn Off" : "Turn On");

        /// <summary>
        /// An empty list gives the "none" wording. Otherwise the names are joined with a comma and
        /// a space, so ["A", "B"] becomes "Active plugins: A, B".
        /// </summary>
        public static string PluginsLabel(IReadOnlyList<string> pluginNames, bool russian)
        {
            if (pluginNames.Count == 0)
            {
                return russian ? "Активные плагины: не найдены" : "Active plugins: none";
            }
            var part = string.Join(", ", pluginNames);
            return russian ? ("Активные плагины: " + part) : ("Active plugins: " + part);
        }

        public static string ClientsSectionTitle(bool russian) => russian ? "ИИ-клиенты" : "AI Clients";
        public static string ClientsLoading(bool russian) => russian ? "Проверка подключённых клиентов..." : "Checking installed clients...";
        public static string ReconnectButton(bool russian) => russian ? "Переподключить" : "Reconnect";
        public static string RefreshButton(bool russian) => russian ? "Обновить" : "Refresh";

        /// <summary>
        /// Three known client ids map to display names that are the same in both languages, and any
        /// other id is shown unchanged.
        /// </summary>
        public static string ClientDisplayName(string clientId) => clientId switch
        {
            "claudeDesktop" => "Claude Desktop",
            "claudeCode" => "Claude Code",
            "antigravity" => "Antigravity",
            _ => clientId,
        };

        /// <summary>
        /// A client that is not installed, or whose state is notInstalled, returns early. That
        /// means neither the running suffix nor the error detail is ever added for it.
        /// </summary>
        public static string ClientStateLabel(AiClientStatus client, bool russian)
        {
            if (!client.Installed || client.State == "notInstalled")
            {
                return russian ? "Не установлен" : "Not installed";
            }

            // An unrecognised state code is shown raw rather than translated.
            var label = client.State switch
            {
                "registered" => russian ? "Подключён" : "Connected",
                "notRegistered" => russian ? "Не подключён" : "Not connected",
                "registeredOther" => russian ? "Подключена другая копия" : "Another copy connected",
                "error" => russian ? "Ошибка" : "Error",
                _ => client.State,
            };

            // The running suffix is added only to the registered state. A client that is running
            // but in another state gets just its base label.
            if (client.State == "registered" && client.ClientRunning)
            {
                return russian ? (label + " (работает)") : (label + " (running)");
            }

            // The error detail is appended untranslated after a colon, so state "error" with Error
            // "timeout" gives "Error: timeout" in English. A blank Error leaves the plain label.
            if (client.State == "error" && !string.IsNullOrWhiteSpace(client.Error))
            {
                return label + ": " + client.Error;
            }

            return label;
        }

        public static string ToastsSectionTitle(bool russian) => russian ? "Уведомления (Toast)" : "Notifications (Toast)";

        /// <summary>
        /// Enum values not listed here appear under their ToString name, in both languages.
        /// </summary>
        public static string ToastModeLabel(McpToastMode mode, bool russian) => mode switch
        {
            McpToastMode.All => russian ? "Все вызовы агента" : "All agent calls",
            McpToastMode.ErrorsOnly => russian ? "Только ошибки" : "Errors only",
            McpToastMode.Off => russian ? "Выключены" : "Off",
            _ => mode.ToString(),
        };

        public static string ToastDurationLabel(bool russian) => russian ? "Длительность показа (сек):" : "Display duration (sec):";

        public static string HistorySectionTitle(bool russian) => russian ? "История и журналы" : "History & Logs";
        public static string HistoryEnabledLabel(bool russian) => russian ? "Сохранять историю вызовов агента" : "Record agent call history";
        public static string HistoryScopeCaption(bool russian) => russian ? "Показывать по умолчанию:" : "Default scope:";

        public static string HistoryScopeLabel(McpHistoryScope scope, bool russian) => scope switch
        {
            McpHistoryScope.CurrentRevit => russian ? "Этот Revit" : "This Revit",
            McpHistoryScope.All => russian ? "Все окна Revit" : "All Revit windows",
            _ => scope.ToString(),
        };

        public static string OpenLogsButton(bool russian) => russian ? "Открыть папку журналов" : "Open logs folder";

        /// <summary>
        /// Differs from HistoryScopeLabel only for All, which gets a shorter word here.
        /// </summary>
        public static string HistoryScopeShortLabel(McpHistoryScope scope, bool russian) => scope switch
        {
            McpHistoryScope.CurrentRevit => russian ? "Этот Revit" : "This Revit",
            McpHistoryScope.All => russian ? "Все" : "All",
            _ => scope.ToString(),
        };

        public static string HistoryErrorsOnlyLabel(bool russian) => russian ? "Только ошибки" : "Errors only";
        public static string HistorySearchPlaceholder(bool russian) => russian ? "Поиск по инструменту, плагину или результату..." : "Search tool, plugin, or summary...";
        public static string HistoryTimeColumn(bool russian) => russian ? "Время" : "Time";
        public static string HistoryPluginColumn(bool russian) => russian ? "Плагин" : "Plugin";
        public static string HistoryToolColumn(bool russian) => russian ? "Инструмент" : "Tool";
        public static string HistoryStatusColumn(bool russian) => russian ? "Статус" : "Status";
        public static string HistoryDurationColumn(bool russian) => russian ? "Длит." : "Duration";

        /// <summary>
        /// Equal counts show only the total, so 12 of 12 gives "Total: 12" and 0 of 0 gives "Total:
        /// 0", while 5 of 12 gives "Showing: 5 of 12".
        /// </summary>
        public static string HistoryCountLabel(int shown, int total, bool russian)
        {
            if (shown == total)
            {
                return russian ? $"Всего: {total}" : $"Total: {total}";
            }
            return russian ? $"Показано: {shown} из {total}" : $"Showing: {shown} of {total}";
        }

        /// <summary>
        /// hasAnyInScope separates "filters hid every call" from "no call was ever recorded", so
        /// the user knows whether loosening the filters would help.
        /// </summary>
        public static string HistoryEmptyLabel(bool hasAnyInScope, bool russian)
            => hasAnyInScope
                ? (russian ? "По выбранным фильтрам ничего не найдено." : "No calls match the current filters.")
                : (russian ? "Вызовов ИИ-агента пока нет." : "No AI agent calls recorded yet.");

        public static string HistorySelectCallHint(bool russian)
            => russian ? "Выберите вызов в списке, чтобы посмотреть подробности." : "Select a call in the list to inspect details.";

        /// <summary>
        /// This hint explains an empty history when recording is turned off, a case the empty-list
        /// label does not cover.
        /// </summary>
        public static string HistoryRecordingDisabledHint(bool russian)
            => russian ? "Запись истории отключена в настройках." : "History recording is off in Settings.";

        public static string ClearHistoryButton(bool russian) => russian ? "Очистить историю" : "Clear history";
        public static string CloseButton(bool russian) => russian ? "Закрыть" : "Close";
    }
}
