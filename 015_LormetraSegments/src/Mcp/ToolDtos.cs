/*
 * Defines the JSON shapes of the segments MCP tools' arguments and results. JsonPropertyName fixes
 * each wire name, so renaming a C# property does not change the JSON. ListTypesArguments adds a
 * text filter, a schedule-group filter and offset/limit paging to McpDocumentArguments. The two
 * list results share units, totalCount, offset, limit and truncated fields around one page of
 * items. String properties default to empty and lists to new instances, so they serialize as
 * values rather than null unless a caller sets them to null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Tools;
using Lormetra.Segments.Core.AgentApi;

namespace Lormetra.Segments.Mcp;

/// <summary>Input of <c>segments_list_types</c> (the fields its schema declares).</summary>
internal sealed class ListTypesArguments : McpDocumentArguments
{
    /// <summary>
    /// Nullable, so an omitted filter stays null.
    /// </summary>
    [JsonPropertyName("text")] public string? Text { get; set; }
    [JsonPropertyName("scheduleGroup")] public string? ScheduleGroup { get; set; }
    [JsonPropertyName("offset")] public int Offset { get; set; }
    /// <summary>
    /// When the JSON omits limit, SegmentListQuery.DefaultLimit stays; Offset has no initializer
    /// and defaults to 0.
    /// </summary>
    [JsonPropertyName("limit")] public int Limit { get; set; } = SegmentListQuery.DefaultLimit;
}

/// <summary>Output of <c>segments_list_types</c>: one page of segment types.</summary>
internal sealed class ListTypesResultDto
{
    [JsonPropertyName("units")] public string Units { get; set; } = string.Empty;
    [JsonPropertyName("totalCount")] public int TotalCount { get; set; }
    [JsonPropertyName("offset")] public int Offset { get; set; }
    [JsonPropertyName("limit")] public int Limit { get; set; }
    [JsonPropertyName("truncated")] public bool Truncated { get; set; }
    /// <summary>
    /// Starts as an empty list, so a page with no matches serializes as [] rather than null.
    /// </summary>
    [JsonPropertyName("types")] public List<SegmentTypeDto> Types { get; set; } = new();
}

/// <summary>Output of <c>segments_list_segments</c>: one page of placed segments.</summary>
internal sealed class ListSegmentsResultDto
{
    [JsonPropertyName("units")] public string Units { get; set; } = string.Empty;
    [JsonPropertyName("totalCount")] public int TotalCount { get; set; }
    [JsonPropertyName("offset")] public int Offset { get; set; }
    [JsonPropertyName("limit")] public int Limit { get; set; }
    [JsonPropertyName("truncated")] public bool Truncated { get; set; }
    [JsonPropertyName("segments")] public List<SegmentInstanceDto> Segments { get; set; } = new();
}

/// <summary>A segment's start point in millimetres.</summary>
internal sealed class PointDto
{
    [JsonPropertyName("x")] public double X { get; set; }
    [JsonPropertyName("y")] public double Y { get; set; }
    [JsonPropertyName("z")] public double Z { get; set; }
}

/// <summary>One schedule group in <c>segments_get_status</c>.</summary>
internal sealed class ScheduleGroupStatusDto
{
    [JsonPropertyName("groupName")] public string GroupName { get; set; } = string.Empty;
    [JsonPropertyName("typeCount")] public int TypeCount { get; set; }
    [JsonPropertyName("includedPlateCount")] public int IncludedPlateCount { get; set; }
    /// <summary>
    /// ViewExists and ViewScheduleName are separate fields; the name defaults to empty when nothing
    /// sets it.
    /// </summary>
    [JsonPropertyName("viewExists")] public bool ViewExists { get; set; }
    [JsonPropertyName("viewScheduleName")] public string ViewScheduleName { get; set; } = string.Empty;
}

/// <summary>A schedule group that <c>segments_create_schedules</c> left out, and why.</summary>
internal sealed class ScheduleSkippedItemDto
{
    [JsonPropertyName("groupName")] public string GroupName { get; set; } = string.Empty;
    /// <summary>
    /// Reason defaults to empty, so an item built without one still serializes a string.
    /// </summary>
    [JsonPropertyName("reason")] public string Reason { get; set; } = string.Empty;
}

/// <summary>One changed field of <c>segments_edit_type</c>, in display values.</summary>
internal sealed class FieldDeltaDto
{
    [JsonPropertyName("field")] public string Field { get; set; } = string.Empty;
    /// <summary>
    /// Both values are nullable, so a field without a previous or new display value serializes as
    /// null.
    /// </summary>
    [JsonPropertyName("oldValue")] public string? OldValue { get; set; }
    [JsonPropertyName("newValue")] public string? NewValue { get; set; }
}
