using System.Collections.Generic;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Tools;

namespace Lormetra.Segments.Mcp;

/// <summary>
/// Arguments for '<c>segments_create_schedules</c>'.
/// </summary>
internal sealed class CreateSchedulesArguments : McpChangeArguments
{
    /// <summary>Schedule group names to create; omitted means all groups with included segments.</summary>
    [JsonPropertyName("groups")]
    public List<string>? Groups { get; set; }
}
