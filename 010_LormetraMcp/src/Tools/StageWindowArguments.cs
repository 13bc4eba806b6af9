using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools;

/// <summary>Arguments for staging the Revit window: what to do with it and, optionally, its size and position in screen pixels.</summary>
internal sealed class StageWindowArguments
{
    /// <summary>
    /// Nothing here checks or parses the action; any string, or null, is accepted as it arrives.
    /// </summary>
    [JsonPropertyName("action")]
    public string? Action { get; set; }

    [JsonPropertyName("width")]
    public int? Width { get; set; }

    [JsonPropertyName("height")]
    public int? Height { get; set; }

    [JsonPropertyName("x")]
    public int? X { get; set; }

    [JsonPropertyName("y")]
    public int? Y { get; set; }
}
