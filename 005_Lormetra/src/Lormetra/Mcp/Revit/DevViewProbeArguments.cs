using System.Collections.Generic;
using System.Text.Json.Serialization;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Diagnostics;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Arguments of <c>lormetra_dev_view_probe</c>; none.
/// </summary>
internal sealed class DevViewProbeArguments
{
}

/// <summary>
/// Shape of the result of <c>lormetra_dev_view_probe</c>.
/// </summary>
internal sealed class ViewProbeReport
{
    /// <summary>
    /// The list is kept as given, not copied, so whoever builds it should not change it afterwards.
    /// </summary>
    public ViewProbeReport(IReadOnlyList<string> lines)
    {
        Lines = lines;
    }

    [JsonPropertyName("lines")]
    public IReadOnlyList<string> Lines { get; }
}
