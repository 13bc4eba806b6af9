namespace Lormetra.Mcp.Connect;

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
