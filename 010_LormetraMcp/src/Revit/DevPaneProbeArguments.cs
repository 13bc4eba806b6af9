/*
 * Carries the pane probe's input, an optional action and target read from JSON, and its output, a
 * list of report lines serialized as 'lines'.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Revit
{
    internal sealed class DevPaneProbeArguments
    {
        [JsonPropertyName("action")]
        public string? Action { get; set; }

        [JsonPropertyName("target")]
        public string? Target { get; set; }
    }

    internal sealed class PaneProbeReport
    {
        public PaneProbeReport(IReadOnlyList<string> lines)
        {
            Lines = lines;
        }

        [JsonPropertyName("lines")]
        public IReadOnlyList<string> Lines { get; }
    }
}
