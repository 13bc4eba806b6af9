using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Segments.Mcp
{
    /// <summary>Arguments for <c>segments_list_segments</c>; document first per convention.</summary>
    internal sealed class ListSegmentsArguments : McpDocumentArguments
    {
        /// <summary>Matches on the catalog mark.</summary>
        [JsonPropertyName("marks")]
        public List<string>? Marks { get; set; }

        /// <summary>Matches on typeId.</summary>
        [JsonPropertyName("typeIds")]
        public List<Guid>? TypeIds { get; set; }

        /// <summary>Schedule group filter.</summary>
        [JsonPropertyName("scheduleGroup")]
        public string? ScheduleGroup { get; set; }

        /// <summary>true = only segments counted in schedules; false = only excluded ones.</summary>
        [JsonPropertyName("includedInSchedule")]
        public bool? IncludedInSchedule { get; set; }

        /// <summary>Optional text match.</summary>
        [JsonPropertyName("text")]
        public string? Text { get; set; }

        /// <summary>Skip this many matching rows. Defaults to 0.</summary>
        [JsonPropertyName("offset")]
        public int Offset { get; set; }

        /// <summary>Return at most this many rows. Defaults to 100.</summary>
        [JsonPropertyName("limit")]
        public int Limit { get; set; } = 100;
    }
}
