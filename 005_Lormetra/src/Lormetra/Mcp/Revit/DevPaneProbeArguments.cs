/*
 * Holds the pane probe's JSON arguments, an optional action and target, and wraps the probe's text
 * lines into the structured report it returns.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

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
