/*
 * Builds the English and Russian texts around the Agent Mode button. PluginNames and
 * PluginIdsOfProcess turn pipe names into readable plugin names for ToolTip. NoticeAfter turns an
 * AiAgentStatus from a toggle into a problem, Off or On notice, and Unexpected gives a generic
 * error notice. The remaining methods return fixed strings, and SettingsHintLine becomes the hint
 * on every Off and On notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Mcp.Transport;

namespace Lormetra.Mcp.Connect
{
    internal static class AgentModeTexts
    {
        /// <summary>
        /// Ordinal keys, so only exact lowercase ids map to product names.
        /// </summary>
        private static readonly Dictionary<string, string> ProductNames =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                { "whyhidden", "WhyHidden" },
                { "modelguard", "ModelGuard" },
                { "segments", "Segments" },
                { "whatschanged", "WhatsChanged" }
            };

        public static IReadOnlyList<string> PluginNames(IEnumerable<string> pluginIds)
        {
            // Order and duplicates are kept, and unknown ids pass through unchanged, so
            // ["segments", "foo"] becomes ["Segments", "foo"].
            return pluginIds
                .Select(id => ProductNames.TryGetValue(id, out string name) ? name : id)
                .ToArray();
        }

        public static IReadOnlyList<string> PluginIdsOfProcess(
            IEnumerable<string> pipeNames,
            int processId)
        {
            // Names that fail to parse or that belong to another process become null, and OfType
            // drops them. The rest are de-duplicated and sorted ordinally, so two pipes of one
            // plugin in this process yield one id.
            return pipeNames
                .Select(name => PipeNames.TryParse(
                    name, out string id, out int pid) && pid == processId ? id : null)
                .OfType<string>()
                .Distinct(StringComparer.Ordinal)
                .OrderBy(id => id, StringComparer.Ordinal)
                .ToArray();
        }

        public static string ToolTip(
            bool on,
            IReadOnlyList<string> pluginNames,
            bool russian)
        {
            // An empty list leaves out the plugin line, giving two lines instead of three; the
            // Shift+click line is always last.
            string plugins = pluginNames.Count > 0
                ? string.Join(", ", pluginNames)
                : null;
            if (russian)
            {
                string state = on
                    ? "Режим агента включён: ИИ-агент работает с плагинами Lormetra. Щёлкните, чтобы выключить."
                    : "Режим агента выключен. Щёлкните, чтобы подключить ИИ-агента к плагинам Lormetra.";
                string pluginsLine = plugins == null
                    ? state
                    : state + "\nРаботает с плагинами: " + plugins + ".";
                // The Russian and English branches build the same layout: state, an optional
                // plugin line, then the settings hint.
                return pluginsLine + "\nShift+щелчок: настройки и история.";
            }

            string english = on
                ? "Agent Mode is on: the AI agent works with the Lormetra plugins. Click to turn it off."
                : "Agent Mode is off. Click to connect an AI agent to the Lormetra plugins.";
            string englishPluginsLine = plugins == null
                ? english
                : english + "\nWorks with plugins: " + plugins + ".";
            return englishPluginsLine + "\nShift+click: settings and history.";
        }

        public static AgentModeNotice NoticeAfter(
            AiAgentStatus status,
            bool turningOn,
            bool russian)
        {
            // Problems are checked before the on/off outcome. AdapterNotFound, NoClients, Timeout
            // and Failed give the same notice whether turning on or off, and any Problem value
            // with no matching case falls through to the normal notices.
            switch (status.Problem)
            {
                case AiAgentProblem.AdapterNotFound:
                    return russian
                        ? AgentModeNotice.Problem(
                            "Не хватает части плагина Lormetra.",
                            "Переустановите его с сайта addins.example.")
                        : AgentModeNotice.Problem(
                            "Part of the Lormetra plugin is missing.",
                            "Reinstall it from addins.example.");
                case AiAgentProblem.NoClients:
                    return russian
                        ? AgentModeNotice.Problem(
                            "Не найден ИИ-клиент.",
                            "Установите Claude Desktop, Claude Code или Antigravity и включите режим агента снова.")
                        : AgentModeNotice.Problem(
                            "No AI client found.",
                            "Install Claude Desktop, Claude Code or Antigravity and turn on Agent Mode again.");
                case AiAgentProblem.Timeout:
                    return russian
                        ? AgentModeNotice.Problem(
                            "Не получилось.",
                            "Попробуйте ещё раз.")
                        : AgentModeNotice.Problem(
                            "That did not work.",
                            "Please try again.");
                case AiAgentProblem.Failed:
                    return russian
                        ? AgentModeNotice.Problem(
                            "Не удалось изменить настройки ИИ-клиента.",
                            "Закройте его и попробуйте ещё раз.")
                        : AgentModeNotice.Problem(
                            "Could not change the AI client settings.",
                            "Close it and try again.");
                // Partial only counts when turning on; when turning off it falls through to the
                // Off notice. The message joins the connected clients, for example "Agent Mode is
                // on only for Claude Desktop and Claude Code."
                case AiAgentProblem.Partial when turningOn:
                    return russian
                        ? AgentModeNotice.Problem(
                            "Режим агента включён только для " + string.Join(" и ", status.ConnectedClients.Select(ClientName)) + ".",
                            "Выключите его и включите снова.")
                        : AgentModeNotice.Problem(
                            "Agent Mode is on only for " + string.Join(" and ", status.ConnectedClients.Select(ClientName)) + ".",
                            "Turn it off and on again.");
            }

            // Turning off reports success with ShortTime and the settings hint, whatever
            // NeedsRestart says.
            if (!turningOn)
                return new AgentModeNotice(
                    AgentModeNoticeKind.Off,
                    russian
                        ? "Режим агента выключен. ИИ-агент больше не работает с Revit."
                        : "Agent Mode is off. The AI agent no longer works with Revit.",
                    null,
                    AgentModeNotice.ShortTime,
                    SettingsHintLine(russian));

            // Only when NeedsRestart is set, and only for clients with both Changed and
            // ClientRunning set. Only Claude Desktop and Claude Code are listed, Desktop first, so
            // Antigravity never appears. For example, both Claude clients changed and running
            // gives "Please restart Claude Desktop and Claude Code."
            string[] restart = status.NeedsRestart
                ? status.Clients
                    .Where(c => c.Changed && c.ClientRunning)
                    .Select(c => c.Client)
                    .Where(c => c == "claudeDesktop" || c == "claudeCode")
                    .Distinct(StringComparer.Ordinal)
                    .OrderBy(c => c == "claudeDesktop" ? 0 : 1)
                    .Select(ClientName)
                    .ToArray()
                : Array.Empty<string>();
            // With nothing to restart, the notice has no action line and uses the 5-second
            // ShortTime.
            if (restart.Length == 0)
                return new AgentModeNotice(
                    AgentModeNoticeKind.On,
                    russian
                        ? "Режим агента включён. ИИ-агент может работать с плагинами Lormetra."
                        : "Agent Mode is on. The AI agent can work with the Lormetra plugins.",
                    null,
                    AgentModeNotice.ShortTime,
                    SettingsHintLine(russian));

            // A restart request puts the client list in the action line and uses the 15-second
            // LongTime.
            return new AgentModeNotice(
                AgentModeNoticeKind.On,
                russian
                    ? "Режим агента включён."
                    : "Agent Mode is on.",
                russian
                    ? "Перезапустите " + string.Join(" и ", restart) + "."
                    : "Please restart " + string.Join(" and ", restart) + ".",
                AgentModeNotice.LongTime,
                SettingsHintLine(russian));
        }

        /// <summary>
        /// Generic error notice that names no cause and no client.
        /// </summary>
        public static AgentModeNotice Unexpected(bool russian)
        {
            return russian
                ? AgentModeNotice.Problem(
                    "Не получилось переключить режим агента.",
                    "Попробуйте ещё раз.")
                : AgentModeNotice.Problem(
                    "Could not switch Agent Mode.",
                    "Please try again.");
        }

        /// <summary>
        /// Multi-line text: one usage line, one line on how to open the window, and three bullet
        /// lines.
        /// </summary>
        public static string ExtendedToolTip(bool russian)
        {
            return russian
                ? "Нажмите кнопку, чтобы включить или выключить режим ИИ-агента.\nНажмите стрелку под кнопкой, кнопку с зажатой клавишей Shift или значок ⚙ в уведомлении, чтобы открыть окно настроек и истории:\n• подключение Claude Desktop, Claude Code и Antigravity;\n• настройка Toast-уведомлений во время работы агента;\n• история вызовов и папка журналов."
                : "Click the button to turn AI Agent Mode on or off.\nClick the arrow below the panel, Shift+click the button or click the ⚙ icon in a notice to open the Settings & History window:\n• Claude Desktop, Claude Code and Antigravity connections;\n• Toast notification preferences during agent runs;\n• Call history and logs folder.";
        }

        public static string SettingsLinkToolTip(bool russian)
        {
            return russian ? "Настройки и история" : "Settings & History";
        }

        /// <summary>
        /// Two-line caption in which the \n splits the label.
        /// </summary>
        public static string SettingsSlideOutCaption(bool russian)
        {
            return russian
                ? "Настройки\nи история"
                : "Settings\n& History";
        }

        public static string SettingsSlideOutToolTip(bool russian)
        {
            return russian
                ? "Открыть настройки уведомлений, подключения клиентов и историю вызовов ИИ-агента."
                : "Open notification settings, AI client connections and agent call history.";
        }

        /// <summary>
        /// Hint line added to the Off and On notices from NoticeAfter and never to problem notices.
        /// </summary>
        private static string SettingsHintLine(bool russian)
        {
            return russian
                ? "Настройки и история: значок ⚙ или Shift+щелчок по кнопке."
                : "Settings and history: the ⚙ icon or Shift+click on the button.";
        }

        private static string ClientName(string client)
        {
            // Maps status client keys to display names; unknown keys are shown as they are.
            switch (client)
            {
                case "claudeDesktop":
                    return "Claude Desktop";
                case "claudeCode":
                    return "Claude Code";
                case "antigravity":
                    return "Antigravity";
                default:
                    return client;
            }
        }
    }
}
