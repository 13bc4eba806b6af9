/*
 * Holds the protocol revision and the product string. SupportedProtocolVersions is a one-element
 * list containing Protocol.
 */
using System.Collections.Generic;

namespace Lormetra.Mcp.Protocol
{
    /// <summary>The revisions this implementation can speak.</summary>
    public static class McpVersion
    {
        public const int Protocol = 1;
        public const string Product = "0.5.0";

        public static IReadOnlyList<int> SupportedProtocolVersions { get; } = new[] { Protocol };
    }
}
