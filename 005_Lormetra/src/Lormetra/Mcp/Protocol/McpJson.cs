/*
 * Builds serializer options that omit null properties. Each call returns a new instance, so one
 * caller changing it does not affect others.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Protocol
{
    /// <summary>
    /// Knobs that affect the wire format.
    /// </summary>
    internal static class McpJson
    {
        public static JsonSerializerOptions CreateOptions()
        {
            return new JsonSerializerOptions
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            };
        }
    }
}
