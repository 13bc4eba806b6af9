using Lormetra.Mcp.Adapter.Screenshots;

namespace Lormetra.Mcp.Adapter.Dialogs;

/// <summary>What was read of one dialog: its process, whether it is modal, and its controls in reading order.</summary>
internal sealed record DialogSnapshot(int ProcessId, bool IsModal, IReadOnlyList<DialogControl> Controls, bool Truncated);

/// <summary>
/// One control of a dialog. <paramref name="Token"/> is the live UI Automation element the
/// control was read from; only that element can be pressed.
/// </summary>
internal sealed record DialogControl(ControlKind Kind, string Name, string AutomationId, bool Enabled, bool? Checked,
    bool InTitleBar, bool IsPassword, bool Offscreen, object? Token);

/// <summary>Whether the buttons of a window may be pressed, why not, and whether it is a Lormetra plugin window.</summary>
internal sealed record DialogAccess(bool Clickable, string? Reason, bool IsPluginWindow);

/// <summary>UI Automation could not read or press; the message is meant for the AI client.</summary>
internal sealed class DialogUiException(string message, Exception? inner = null) : Exception(message, inner);

/// <summary>The outcome of looking for a button by name.</summary>
internal sealed record ButtonMatch(MatchKind Kind, DialogControl? Button, IReadOnlyList<DialogControl> Candidates, bool DisabledMatch);

/// <summary>Finds the one pressable button with an exact name (and automation id, when given).</summary>
internal static class ButtonMatcher
{
    public static ButtonMatch Find(IReadOnlyList<DialogControl> controls, string name, string? automationId)
    {
        // Names compare trimmed and case-sensitive: the name the agent copied from the list.
        var named = controls.Where(c => c.Kind == ControlKind.Button && DialogGuard.IsListed(c)
                                        && string.Equals(c.Name.Trim(), name.Trim(), StringComparison.Ordinal)).ToArray();
        var pressable = named.Where(DialogGuard.CanPress)
            .Where(c => automationId is null || c.AutomationId == automationId).ToArray();
        return pressable.Length switch
        {
            1 => new ButtonMatch(MatchKind.Found, pressable[0], pressable, false),
            0 => new ButtonMatch(MatchKind.None, null, [], named.Any(c => !c.Enabled)),
            _ => new ButtonMatch(MatchKind.Ambiguous, null, pressable, false),
        };
    }
}

/// <summary>
/// The rules of what the dialog tools may show and press. ModelGuard windows are answered by the
/// user alone; title-bar buttons and password fields are never listed.
/// </summary>
internal static class DialogGuard
{
    private static readonly string[] PluginNames = ["Lormetra", "WhyHidden", "ModelGuard", "Segments", "WhatsChanged"];

    /// <summary>Words of buttons that may delete, overwrite or trust something.</summary>
    private static readonly string[] CautionWords =
        ["delete", "remove", "overwrite", "replace", "discard", "don't save", "do not save", "always load", "trust", "purge", "unload", "detach"];

    /// <summary>In a plugin window, buttons that change the model are a caution too.</summary>
    private static readonly string[] PluginCautionWords = ["apply", "fix"];

    public static DialogAccess Evaluate(ScreenWindow window) => IsModelGuard(window)
        ? new DialogAccess(false, "This is a ModelGuard window: only the user answers it. Ask the user to decide.", true)
        : new DialogAccess(true, null, IsLormetraPluginWindow(window));

    public static bool IsModelGuard(ScreenWindow window) => window.Title.Contains("ModelGuard", StringComparison.OrdinalIgnoreCase);

    public static bool IsLormetraPluginWindow(ScreenWindow window) =>
        PluginNames.Any(name => window.Title.Contains(name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Whether a control is reported at all: not a caption button, not a password field.</summary>
    public static bool IsListed(DialogControl control) => !control.InTitleBar && !control.IsPassword;

    /// <summary>Whether a control can be aimed at by a press: a listed, enabled, visible button with a name.</summary>
    public static bool CanPress(DialogControl control) =>
        control.Kind == ControlKind.Button && IsListed(control) && control.Enabled && !control.Offscreen && control.Name.Trim().Length > 0;

    public static bool IsCaution(string buttonName, bool isPluginWindow)
    {
        var name = buttonName.Trim().Replace('’', '\'');
        return CautionWords.Any(word => name.Contains(word, StringComparison.OrdinalIgnoreCase))
               || isPluginWindow && PluginCautionWords.Any(word => name.Contains(word, StringComparison.OrdinalIgnoreCase));
    }
}
