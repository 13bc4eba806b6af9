using System;
using System.Linq;

namespace Lormetra.Mcp.Connect;

/// <summary>Which mood a notice is in.</summary>
public enum AgentModeNoticeKind
{
    /// <summary>Agent Mode is off or is being switched off.</summary>
    Off,

    /// <summary>Agent Mode is being switched on and the clients are being updated.</summary>
    Working,

    /// <summary>Agent Mode is on and the clients have been updated.</summary>
    On,

    /// <summary>Something failed.</summary>
    Error
}

/// <summary>
/// What the notice next to the Agent Mode button says right now: a mood, one sentence and,
/// where needed, the next action. <see cref="AutoClose"/> is the fade timeout for the sentence;
/// it is null for a problem.
/// </summary>
internal sealed class AgentModeNotice
{
    /// <summary>How long a notice that asks for a user action stays visible.</summary>
    public static readonly TimeSpan LongTime = TimeSpan.FromSeconds(15);

    /// <summary>How long any other notice stays visible.</summary>
    public static readonly TimeSpan ShortTime = TimeSpan.FromSeconds(5);

    public AgentModeNotice(AgentModeNoticeKind kind, string message, string? action, TimeSpan? autoClose, string? hint = null)
    {
        Kind = kind;
        Message = message;
        Action = action;
        AutoClose = autoClose;
        Hint = hint;
    }

    public AgentModeNoticeKind Kind { get; }

    public string Message { get; }

    public string? Action { get; }

    public TimeSpan? AutoClose { get; }

    /// <summary>
    /// One line on how to reach the settings and history. Null for a problem, whose action
    /// already says what to do next.
    /// </summary>
    public string? Hint { get; }

    public static AgentModeNotice Problem(string message, string action)
    {
        // A problem has no fade timeout and so stays until it is closed, and it has no hint line.
        return new AgentModeNotice(AgentModeNoticeKind.Error, message, action, autoClose: null);
    }
}

/// <summary>
/// The user-facing texts of the Agent Mode button. <see cref="NoticeAfter"/> turns what a check
/// or a switch-and-check reported into the sentence the notice shows: which mood it is in and
/// which action is still ahead, if any.
/// </summary>
internal static class AgentModeTexts
{
    private static readonly System.Collections.Generic.Dictionary<string, string> ProductNames = new(StringComparer.Ordinal)
    {
        ["whyhidden"] = "WhyHidden",
        ["modelguard"] = "ModelGuard",
        ["segments"] = "Segments",
        ["whatschanged"] = "WhatsChanged"
    };

    /// <summary>The standard product names of the plugin ids.</summary>
    public static string[] PluginNames(System.Collections.Generic.IEnumerable<string> pluginIds)
    {
        return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(pluginIds, id => ProductNames.TryGetValue(id, out string? name) ? name : id));
    }

    /// <summary>
    /// The plugin ids of the plugin copies listening in the Revit window with the given process.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<string> PluginIdsOfProcess(System.Collections.Generic.IEnumerable<string> pipeNames, int processId)
    {
        return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(
            System.Linq.Enumerable.Distinct(System.Linq.Enumerable.OfType<string>(System.Linq.Enumerable.Select(pipeNames, name =>
            {
                // Names that do not parse as plugin pipes, or that belong to another process, map
                // to null and are dropped by OfType.
                return Transport.PipeNames.TryParse(name, out string? pluginId, out int pipeProcessId) && pipeProcessId == processId ? pluginId : null;
            })), StringComparer.Ordinal), pluginId => pluginId, StringComparer.Ordinal));
    }

    /// <summary>
    /// The tooltip of the Agent Mode button: one plain sentence what the button does and, once it
    /// is known, which plugins work through it.
    /// </summary>
    public static string ToolTip(bool on, System.Collections.Generic.IReadOnlyList<string> pluginNames, bool russian)
    {
        string? plugins = pluginNames.Count > 0 ? string.Join(", ", pluginNames) : null;
        if (russian)
        {
            string state = on
                ? "Режим агента включён: ИИ-агент работает с плагинами Lormetra. Щёлкните, чтобы выключить."
                : "Режим агента выключен. Щёлкните, чтобы подключить ИИ-агента к плагинам Lormetra.";
            string info = plugins == null ? state : state + "\nРаботает с плагинами: " + plugins + ".";
            return info + "\nShift+щелчок: настройки и история.";
        }
        string stateEn = on
            ? "Agent Mode is on: the AI agent works with the Lormetra plugins. Click to turn it off."
            : "Agent Mode is off. Click to connect an AI agent to the Lormetra plugins.";
        string infoEn = plugins == null ? stateEn : stateEn + "\nWorks with plugins: " + plugins + ".";
        return infoEn + "\nShift+click: settings and history.";
    }

    /// <param name="turningOn">true when the attempt was to switch the mode on; false for a
    /// switch-off and for replacing the clients after a changed setting.</param>
    public static AgentModeNotice NoticeAfter(AiAgentStatus status, bool turningOn, bool russian)
    {
        switch (status.Problem)
        {
            // Every problem case returns before the on/off texts, so a failed switch never shows a
            // success notice.
            case AiAgentProblem.AdapterNotFound:
                return AgentModeNotice.Problem(russian ? "Не хватает части плагина Lormetra." : "Part of the Lormetra plugin is missing.",
                    russian ? "Переустановите его с сайта jaldara.com." : "Reinstall it from jaldara.com.");
            case AiAgentProblem.NoClients:
                return AgentModeNotice.Problem(russian ? "Не найден ИИ-клиент." : "No AI client found.",
                    russian
                        ? "Установите Claude Desktop, Claude Code или Antigravity и включите режим агента снова."
                        : "Install Claude Desktop, Claude Code or Antigravity and turn on Agent Mode again.");
            case AiAgentProblem.Timeout:
                return AgentModeNotice.Problem(russian ? "Не получилось." : "That did not work.",
                    russian ? "Попробуйте ещё раз." : "Please try again.");
            case AiAgentProblem.Failed:
                return AgentModeNotice.Problem(russian ? "Не удалось изменить настройки ИИ-клиента." : "Could not change the AI client settings.",
                    russian ? "Закройте его и попробуйте ещё раз." : "Close it and try again.");
            case AiAgentProblem.Partial:
                // A partial result only counts as a problem for a switch-on; for a switch-off it
                // drops through to the off notice.
                if (turningOn)
                {
                    // Client names are joined with the Russian word for "and" here, and with "and"
                    // in the English text.
                    string partialAll = string.Join(" и ", status.ConnectedClients.Select(client => ClientName(client)));
                    return AgentModeNotice.Problem(
                        russian ? "Режим агента включён только для " + partialAll + "." : "Agent Mode is on only for " + string.Join(" and ", status.ConnectedClients.Select(ClientName)) + ".",
                        russian ? "Выключите его и включите снова." : "Turn it off and on again.");
                }
                break;
        }

        if (!turningOn)
        {
            return new AgentModeNotice(AgentModeNoticeKind.Off,
                russian ? "Режим агента выключен. ИИ-агент больше не работает с Revit." : "Agent Mode is off. The AI agent no longer works with Revit.",
                action: null, AgentModeNotice.ShortTime, SettingsHintLine(russian));
        }

        // A running client that the check had to change only sees the new settings after a restart.
        string[] restart = status.NeedsRestart
            ? status.Clients.Where(c => c.Changed && c.ClientRunning).Select(c => c.Client).Where(c => c is "claudeDesktop" or "claudeCode")
                .Distinct(StringComparer.Ordinal).OrderBy(c => c == "claudeDesktop" ? 0 : 1).Select(ClientName).ToArray()
            : System.Array.Empty<string>();
        // When no listed client needs a restart, the notice closes after ShortTime and has no
        // action.
        if (restart.Length == 0)
        {
            return new AgentModeNotice(AgentModeNoticeKind.On,
                russian ? "Режим агента включён. ИИ-агент может работать с плагинами Lormetra." : "Agent Mode is on. The AI agent can work with the Lormetra plugins.",
                action: null, AgentModeNotice.ShortTime, SettingsHintLine(russian));
        }

        string names = string.Join(" и ", restart);
        return new AgentModeNotice(AgentModeNoticeKind.On,
            russian ? "Режим агента включён." : "Agent Mode is on.",
            russian ? "Перезапустите " + names + "." : "Please restart " + string.Join(" and ", restart) + ".",
            AgentModeNotice.LongTime, SettingsHintLine(russian));
    }

    /// <summary>A failure of the button's own wiring, not of a dependency of it.</summary>
    public static AgentModeNotice Unexpected(bool russian)
    {
        return AgentModeNotice.Problem(russian ? "Не получилось переключить режим агента." : "Could not switch Agent Mode.",
            russian ? "Попробуйте ещё раз." : "Please try again.");
    }

    /// <summary>
    /// The extended tooltip of the button: what the button does and how to open the settings
    /// and history window.
    /// </summary>
    public static string ExtendedToolTip(bool russian)
    {
        return russian
            ? "Нажмите кнопку, чтобы включить или выключить режим ИИ-агента.\n"
              + "Нажмите стрелку под кнопкой, кнопку с зажатой клавишей Shift или значок ⚙ в уведомлении, чтобы открыть окно настроек и истории:\n"
              + "• подключение Claude Desktop, Claude Code и Antigravity;\n"
              + "• настройка Toast-уведомлений во время работы агента;\n"
              + "• история вызовов и папка журналов."
            : "Click the button to turn AI Agent Mode on or off.\n"
            + "Click the arrow below the panel, Shift+click the button or click the ⚙ icon in a notice to open the Settings & History window:\n"
            + "• Claude Desktop, Claude Code and Antigravity connections;\n"
            + "• Toast notification preferences during agent runs;\n"
            + "• Call history and logs folder.";
    }

    /// <summary>The caption of the settings arrow.</summary>
    public static string SettingsSlideOutCaption(bool russian)
    {
        return russian ? "Настройки\nи история" : "Settings\n& History";
    }

    /// <summary>The tooltip of the settings arrow — one plain sentence what is found behind it.</summary>
    public static string SettingsSlideOutToolTip(bool russian)
    {
        return russian
            ? "Открыть настройки уведомлений, подключения клиентов и историю вызовов ИИ-агента."
            : "Open notification settings, AI client connections and agent call history.";
    }

    /// <summary>The one line on how to reach the settings and call history.</summary>
    private static string SettingsHintLine(bool russian)
    {
        return russian ? "Настройки и история: значок ⚙ или Shift+щелчок по кнопке." : "Settings and history: the ⚙ icon or Shift+click on the button.";
    }

    /// <summary>The tooltip of the settings link.</summary>
    public static string SettingsLinkToolTip(bool russian)
    {
        return russian ? "Настройки и история" : "Settings & History";
    }

    private static string ClientName(string client)
    {
        return client switch
        {
            "claudeDesktop" => "Claude Desktop",
            "claudeCode" => "Claude Code",
            "antigravity" => "Antigravity",
            _ => client
        };
    }
}
