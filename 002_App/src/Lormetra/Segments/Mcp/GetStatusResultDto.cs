/*
 * Defines the JSON shape of the status tool's result, serialized by System.Text.Json under the
 * names given in the attributes. Lists and nested objects start non-null, so an unfilled result
 * still serializes as empty lists and default objects rather than nulls.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lormetra.Segments.Mcp;

internal sealed class GetStatusResultDto
{
    [JsonPropertyName("pluginVersion")]
    public string PluginVersion { get; set; } = string.Empty;

    /// <summary>
    /// Has no initializer, unlike the other strings here, so it serializes as null unless a caller
    /// sets it.
    /// </summary>
    [JsonPropertyName("document")]
    public string Document { get; set; }

    [JsonPropertyName("isReadOnly")]
    public bool IsReadOnly { get; set; }

    [JsonPropertyName("isWorkshared")]
    public bool IsWorkshared { get; set; }

    [JsonPropertyName("license")]
    public LicenseStatusDto License { get; set; } = new LicenseStatusDto();

    [JsonPropertyName("parametersReady")]
    public bool ParametersReady { get; set; }

    /// <summary>
    /// Defaults to "mm" until a caller assigns another unit label.
    /// </summary>
    [JsonPropertyName("units")]
    public string Units { get; set; } = "mm";

    [JsonPropertyName("typeCount")]
    public int TypeCount { get; set; }

    [JsonPropertyName("segmentCount")]
    public int SegmentCount { get; set; }

    [JsonPropertyName("scheduleGroups")]
    public List<ScheduleGroupStatusDto> ScheduleGroups { get; set; } = new List<ScheduleGroupStatusDto>();

    [JsonPropertyName("includedInScheduleCount")]
    public int IncludedInScheduleCount { get; set; }

    [JsonPropertyName("excludedFromScheduleCount")]
    public int ExcludedFromScheduleCount { get; set; }

    [JsonPropertyName("hub")]
    public HubStatusDto Hub { get; set; } = new HubStatusDto();
}
