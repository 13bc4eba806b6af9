/*
 * Defines the JSON result of the segment selection tool. It separates requested ids into selected,
 * missing from the segment store, and stored but without a plate element, and records whether the
 * view was zoomed.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lormetra.Segments.Mcp;

internal sealed class SelectResultDto
{
    [JsonPropertyName("selectedSegmentIds")]
    public List<Guid> SelectedSegmentIds { get; set; } = new List<Guid>();

    [JsonPropertyName("selectedPlateElementIds")]
    public List<long> SelectedPlateElementIds { get; set; } = new List<long>();

    [JsonPropertyName("missingSegmentIds")]
    public List<Guid> MissingSegmentIds { get; set; } = new List<Guid>();

    [JsonPropertyName("unrenderedSegmentIds")]
    public List<Guid> UnrenderedSegmentIds { get; set; } = new List<Guid>();

    [JsonPropertyName("zoomed")]
    public bool Zoomed { get; set; }
}
