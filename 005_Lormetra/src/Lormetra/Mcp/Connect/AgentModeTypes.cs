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

/// <summary>
/// None is 0, so an unset AiAgentProblem reads as None.
/// </summary>
public enum AiAgentProblem
{
    None = 0,
    AdapterNotFound = 1,
    NoClients = 2,
    Partial = 3,
    Failed = 4,
    Timeout = 5,
}
