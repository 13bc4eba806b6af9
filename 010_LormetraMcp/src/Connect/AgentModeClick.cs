namespace Lormetra.Mcp.Connect;

/// <summary>
/// What one click on the Agent Mode button does.
///
/// A plain click switches the mode. A Shift+click opens the settings window instead.
/// </summary>
public enum AgentModeClickAction
{
    /// <summary>Turn Agent Mode on -- or off, if it is already on.</summary>
    Toggle,

    /// <summary>Open the Settings & History window.</summary>
    OpenSettings
}

/// <summary>Decides what a click on the Agent Mode button means.</summary>
internal static class AgentModeClick
{
    /// <summary>The action for one click.</summary>
    /// <param name="shiftDown">true when Shift is held, false when it is not.</param>
    public static AgentModeClickAction For(bool shiftDown)
    {
        // Shift decides everything here; no other modifier key changes the action.
        return shiftDown ? AgentModeClickAction.OpenSettings : AgentModeClickAction.Toggle;
    }
}
