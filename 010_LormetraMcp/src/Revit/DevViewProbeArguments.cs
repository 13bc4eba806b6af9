using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Revit;

/// <summary>Arguments of the view probe; it takes none.</summary>
internal sealed class DevViewProbeArguments;

/// <summary>The structured content of a view probe result.</summary>
internal sealed class ViewProbeReport(IReadOnlyList<string> lines)
{
    /// <summary>One line per finding, in the order they were read.</summary>
    [JsonPropertyName("lines")]
    public IReadOnlyList<string> Lines { get; } = lines;
}
