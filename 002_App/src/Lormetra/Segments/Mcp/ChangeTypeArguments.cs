/*
 * JSON-bound arguments for a change tool that extend McpChangeArguments with segment ids, an
 * optional target type id, an optional target mark and a length-adjustment confirmation flag.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Revit;
using Lormetra.Mcp.Tools;

namespace Lormetra.Segments.Mcp
{
    internal sealed class ChangeTypeArguments : McpChangeArguments
    {
        [JsonPropertyName("segmentIds")]
        public List<Guid> SegmentIds { get; set; } = new List<Guid>();

        [JsonPropertyName("targetTypeId")]
        public Guid? TargetTypeId { get; set; }

        [JsonPropertyName("targetMark")]
        public string? TargetMark { get; set; }

        [JsonPropertyName("confirmLengthAdjustment")]
        public bool ConfirmLengthAdjustment { get; set; }
    }
}
