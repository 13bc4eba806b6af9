/*
 * Holds the row shapes that the list tools serialize with System.Text.Json. Each property carries
 * a JsonPropertyName, so the camelCase wire name stays fixed if a C# property is renamed. String
 * and object properties that must not be null start as an empty string or a new instance, so an
 * unset value serializes as "" or an empty object rather than null.
 */
using System;
using System.Text.Json.Serialization;

namespace Lormetra.Segments.Mcp;

/// <summary>One segment type row returned by <c>segments_list_types</c>.</summary>
internal sealed class SegmentTypeDto
{
    [JsonPropertyName("typeId")] public Guid TypeId { get; set; }
    [JsonPropertyName("description")] public string? Description { get; set; }
    [JsonPropertyName("length")] public double Length { get; set; }
    [JsonPropertyName("width")] public double Width { get; set; }
    [JsonPropertyName("thickness")] public double Thickness { get; set; }
    /// <summary>
    /// A string, which ListTypesTool copies without unit conversion, unlike the numeric dimensions
    /// above.
    /// </summary>
    [JsonPropertyName("unfoldedWidth")] public string? UnfoldedWidth { get; set; }
    [JsonPropertyName("hasImage")] public bool HasImage { get; set; }
    [JsonPropertyName("segmentCount")] public int SegmentCount { get; set; }
    [JsonPropertyName("mark")] public string Mark { get; set; } = string.Empty;
    /// <summary>
    /// Holds the enum member name produced by ToString in ListTypesTool.
    /// </summary>
    [JsonPropertyName("lengthMode")] public string LengthMode { get; set; } = string.Empty;
    [JsonPropertyName("scheduleGroup")] public string ScheduleGroup { get; set; } = string.Empty;
    [JsonPropertyName("ralCode")] public string RalCode { get; set; } = string.Empty;
    /// <summary>
    /// Starts as a new RgbDto, so a row whose color is never set serializes as black, with all
    /// channels 0.
    /// </summary>
    [JsonPropertyName("color")] public RgbDto Color { get; set; } = new();
}

/// <summary>One placed segment instance returned by <c>segments_list_segments</c>.</summary>
internal sealed class SegmentInstanceDto
{
    [JsonPropertyName("segmentId")] public Guid SegmentId { get; set; }
    /// <summary>
    /// The plate's element id held as a 64-bit number.
    /// </summary>
    [JsonPropertyName("plateElementId")] public long PlateElementId { get; set; }
    [JsonPropertyName("typeId")] public Guid TypeId { get; set; }
    [JsonPropertyName("description")] public string? Description { get; set; }
    /// <summary>
    /// Filled by FeetToDisplay, so the value is in the unit code the result reports, not in feet.
    /// </summary>
    [JsonPropertyName("length")] public double Length { get; set; }
    [JsonPropertyName("isWidthMirrored")] public bool IsWidthMirrored { get; set; }
    [JsonPropertyName("overlap")] public double Overlap { get; set; }
    [JsonPropertyName("sideOffset")] public double SideOffset { get; set; }
    [JsonPropertyName("includedInSchedule")] public bool IncludedInSchedule { get; set; }
    [JsonPropertyName("mark")] public string Mark { get; set; } = string.Empty;
    [JsonPropertyName("ralCode")] public string RalCode { get; set; } = string.Empty;
    [JsonPropertyName("color")] public RgbDto Color { get; set; } = new();
    [JsonPropertyName("scheduleGroup")] public string ScheduleGroup { get; set; } = string.Empty;
    /// <summary>
    /// Each coordinate is converted separately into display units by ListSegmentsTool.
    /// </summary>
    [JsonPropertyName("startPoint")] public PointDto StartPoint { get; set; } = new();
}

/// <summary>An RGB color with 8-bit channels.</summary>
internal sealed class RgbDto
{
    /// <summary>
    /// Serialized as "r", with "g" and "b" below. Each channel is a byte, so the range is 0 to 255.
    /// </summary>
    [JsonPropertyName("r")] public byte Red { get; set; }
    [JsonPropertyName("g")] public byte Green { get; set; }
    [JsonPropertyName("b")] public byte Blue { get; set; }
}
