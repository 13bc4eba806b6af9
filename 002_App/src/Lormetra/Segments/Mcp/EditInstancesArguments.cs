using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Tools;

namespace Lormetra.Segments.Mcp;

/// <summary>
/// Arguments for '<c>segments_edit_instances</c>'.
/// </summary>
internal sealed class EditInstancesArguments : McpChangeArguments
{
    /// <summary>New length in active project units; null leaves lengths unchanged.</summary>
    [JsonPropertyName("length")]
    public double? Length { get; set; }

    /// <summary>New RAL Classic code; null leaves colors unchanged.</summary>
    [JsonPropertyName("ralCode")]
    public string? RalCode { get; set; }

    /// <summary>True to switch a Shared type to Unique instead of refusing.</summary>
    [JsonPropertyName("switchTypeToUnique")]
    public bool SwitchTypeToUnique { get; set; }

    /// <summary>Placed segment GUIDs to edit.</summary>
    [JsonPropertyName("segmentIds")]
    public List<Guid> SegmentIds { get; set; } = new List<Guid>();
}
