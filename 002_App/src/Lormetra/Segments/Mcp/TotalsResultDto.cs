/*
 * Defines data shapes for the totals result, serialized by System.Text.Json. Grouped rows sit
 * under named groups, while excluded rows form one flat list. Each row, each group and the result
 * as a whole carry their own count and total-length fields. Strings, lists and colours start
 * non-null, so unfilled data serializes as empty values.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lormetra.Segments.Mcp;

internal sealed class TotalsRowDto
{
    [JsonPropertyName("typeId")]
    public Guid TypeId { get; set; }

    [JsonPropertyName("mark")]
    public string Mark { get; set; } = string.Empty;

    [JsonPropertyName("ralCode")]
    public string RalCode { get; set; } = string.Empty;

    [JsonPropertyName("color")]
    public RgbDto Color { get; set; } = new RgbDto();

    [JsonPropertyName("length")]
    public double Length { get; set; }

    [JsonPropertyName("count")]
    public int Count { get; set; }

    /// <summary>
    /// Row, group and result totals are independent fields; nothing in these classes derives one
    /// from another, so the code that builds the result must keep them consistent.
    /// </summary>
    [JsonPropertyName("totalLength")]
    public double TotalLength { get; set; }
}

internal sealed class TotalsGroupDto
{
    [JsonPropertyName("groupName")]
    public string GroupName { get; set; } = string.Empty;

    [JsonPropertyName("rows")]
    public List<TotalsRowDto> Rows { get; set; } = new List<TotalsRowDto>();

    [JsonPropertyName("count")]
    public int Count { get; set; }

    [JsonPropertyName("totalLength")]
    public double TotalLength { get; set; }
}

/// <summary>
/// Carries its own ScheduleGroup because excluded rows sit in one flat list rather than under a
/// TotalsGroupDto.
/// </summary>
internal sealed class TotalsExcludedRowDto
{
    [JsonPropertyName("typeId")]
    public Guid TypeId { get; set; }

    [JsonPropertyName("mark")]
    public string Mark { get; set; } = string.Empty;

    [JsonPropertyName("scheduleGroup")]
    public string ScheduleGroup { get; set; } = string.Empty;

    [JsonPropertyName("ralCode")]
    public string RalCode { get; set; } = string.Empty;

    [JsonPropertyName("color")]
    public RgbDto Color { get; set; } = new RgbDto();

    [JsonPropertyName("length")]
    public double Length { get; set; }

    [JsonPropertyName("count")]
    public int Count { get; set; }

    [JsonPropertyName("totalLength")]
    public double TotalLength { get; set; }
}

internal sealed class GetTotalsResultDto
{
    /// <summary>
    /// Defaults to "mm" as a label for the length values, unless a caller assigns another unit.
    /// </summary>
    [JsonPropertyName("units")]
    public string Units { get; set; } = "mm";

    [JsonPropertyName("groups")]
    public List<TotalsGroupDto> Groups { get; set; } = new List<TotalsGroupDto>();

    [JsonPropertyName("totalIncludedCount")]
    public int TotalIncludedCount { get; set; }

    [JsonPropertyName("totalIncludedLength")]
    public double TotalIncludedLength { get; set; }

    [JsonPropertyName("excluded")]
    public List<TotalsExcludedRowDto> Excluded { get; set; } = new List<TotalsExcludedRowDto>();

    [JsonPropertyName("totalExcludedCount")]
    public int TotalExcludedCount { get; set; }

    [JsonPropertyName("totalExcludedLength")]
    public double TotalExcludedLength { get; set; }
}
