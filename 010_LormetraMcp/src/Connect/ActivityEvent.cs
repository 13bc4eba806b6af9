/*
 * Holds one tool call event in the JSON shape of a single activity log line, using short property
 * names. The feed writes with null values omitted, so an unset process id, duration or summary
 * leaves no property in the line.
 */
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Connect;

/// <summary>
/// One MCP tool call event, written as one line of the activity log.
/// </summary>
internal sealed class ActivityEvent
{
    [JsonPropertyName("id")]
    public string CallId { get; set; } = string.Empty;

    [JsonPropertyName("tool")]
    public string Tool { get; set; } = string.Empty;

    [JsonPropertyName("plugin")]
    public string PluginId { get; set; } = string.Empty;

    [JsonPropertyName("status")]
    public string Status { get; set; } = string.Empty;

    [JsonPropertyName("ts")]
    public DateTimeOffset Timestamp { get; set; }

    [JsonPropertyName("pid")]
    public int? RevitProcessId { get; set; }

    [JsonPropertyName("ms")]
    public long? DurationMs { get; set; }

    [JsonPropertyName("summary")]
    public string? Summary { get; set; }

    /// <summary>
    /// The feed's reader drops any line whose ev or tool is empty, so both must be set for the
    /// event to be read back.
    /// </summary>
    [JsonPropertyName("ev")]
    public string EventKind { get; set; } = string.Empty;
}
