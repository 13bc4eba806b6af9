/*
 * Enums naming agent-mode click actions and notice kinds, with explicit numeric values.
 */
namespace Lormetra.Mcp.Connect;

internal enum AgentModeClickAction
{
    Toggle = 0,
    OpenSettings = 1,
}

internal enum AgentModeNoticeKind
{
    On = 0,
    Off = 1,
    Error = 2,
}
