/*
 * Maps a ribbon click to an action: Shift shows quick info, and a plain click toggles Agent Mode.
 */
namespace Lormetra.Mcp.Connect
{
    internal static class AgentModeClick
    {
        public static AgentModeClickAction For(bool shiftDown)
        {
            return shiftDown
                ? AgentModeClickAction.ShowQuickInfo
                : AgentModeClickAction.ToggleAgentMode;
        }
    }
}
