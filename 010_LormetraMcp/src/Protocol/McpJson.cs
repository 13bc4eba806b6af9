using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Protocol;

internal static class McpJson
{
    /// <summary>
    /// Serializer options shared by the wire envelope and every tool's
    /// structured content. Null members are omitted.
    /// </summary>
    public static JsonSerializerOptions CreateOptions() => new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
}
