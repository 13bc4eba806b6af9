namespace Lormetra.Mcp.Protocol;

/// <summary>
/// The MCP wire protocol version and the product version.
/// </summary>
public static class McpVersion
{
    /// <summary>
    /// A new protocol version has to be added to SupportedProtocolVersions to be accepted.
    /// </summary>
    public const int Protocol = 1;
    public const string Product = "0.5.0";

    /// <summary>
    /// Holds only the current version, so older clients are rejected, not downgraded.
    /// </summary>
    public static IReadOnlyList<int> SupportedProtocolVersions { get; } = new[] { Protocol };
}
