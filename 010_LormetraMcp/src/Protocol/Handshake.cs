/*
 * Data shapes for the connection handshake and the tool listing, with their JSON names fixed by
 * the attributes. HelloResult nests the server identity, the host application's details and a
 * capabilities object. ToolListResult carries the advertised tool definitions.
 */
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Protocol;

/// <summary>
/// Identity exchanged on every connection: protocol version, server, host
/// application and capabilities.
/// </summary>
internal sealed class HelloResult
{
    [JsonPropertyName("protocolVersion")]
    public int ProtocolVersion { get; set; }

    [JsonPropertyName("server")]
    public ServerInfo Server { get; set; } = new();

    [JsonPropertyName("revit")]
    public RevitInfo Revit { get; set; } = new();

    /// <summary>
    /// EmptyResult has no members, so capabilities is written as an empty object.
    /// </summary>
    [JsonPropertyName("capabilities")]
    public EmptyResult Capabilities { get; set; } = new();
}

internal sealed class ServerInfo
{
    [JsonPropertyName("pluginId")]
    public string PluginId { get; set; } = "";

    [JsonPropertyName("pluginName")]
    public string PluginName { get; set; } = "";

    [JsonPropertyName("pluginVersion")]
    public string PluginVersion { get; set; } = "";

    [JsonPropertyName("lormetraMcpVersion")]
    public string LormetraMcpVersion { get; set; } = "";
}

internal sealed class RevitInfo
{
    [JsonPropertyName("version")]
    public string? Version { get; set; }

    [JsonPropertyName("build")]
    public string? Build { get; set; }

    [JsonPropertyName("processId")]
    public int ProcessId { get; set; }

    [JsonPropertyName("language")]
    public string? Language { get; set; }
}

internal sealed class ToolListResult
{
    /// <summary>
    /// Defaults to an empty array, so an unset list serializes as [] rather than null.
    /// </summary>
    [JsonPropertyName("tools")]
    public IReadOnlyList<ToolDefinition> Tools { get; set; } = Array.Empty<ToolDefinition>();
}
