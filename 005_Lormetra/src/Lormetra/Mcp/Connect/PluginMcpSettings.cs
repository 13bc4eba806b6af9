/*
 * Records whether one plugin is enabled for MCP; a new instance is enabled unless set otherwise.
 */
namespace Lormetra.Mcp.Connect
{
    /// <summary>Per-plugin MCP preference.</summary>
    internal sealed record PluginMcpSettings
    {
        public static PluginMcpSettings Default { get; } = new PluginMcpSettings();

        public bool Enabled { get; init; } = true;
    }
}
