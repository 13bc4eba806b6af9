namespace Lormetra.Mcp.Adapter.Registration;

/// <summary>An AI client whose MCP configuration the adapter can manage.</summary>
internal enum AiClientKind
{
    /// <summary>
    /// Each member needs its own configuration location and format when registering.
    /// </summary>
    ClaudeDesktop,
    ClaudeCode,
    Antigravity,
}
