using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools;

/// <summary>3D point as reported to the client: coordinates in decimal feet.</summary>
internal sealed class PointInfo
{
    public PointInfo(ZoomPoint point)
    {
        X = point.X;
        Y = point.Y;
        Z = point.Z;
    }

    [JsonPropertyName("x")]
    public double X { get; }

    [JsonPropertyName("y")]
    public double Y { get; }

    [JsonPropertyName("z")]
    public double Z { get; }
}

/// <summary>Zoom window as reported to the client: two opposite corners in decimal feet.</summary>
internal sealed class WindowInfo
{
    public WindowInfo(ZoomCorners corners)
    {
        First = new PointInfo(corners.First);
        Second = new PointInfo(corners.Second);
    }

    [JsonPropertyName("first")]
    public PointInfo First { get; }

    [JsonPropertyName("second")]
    public PointInfo Second { get; }
}

/// <summary>Result of every navigation tool: the view as it is after the change, plus which ids were skipped.</summary>
internal sealed class NavigationResult
{
    public NavigationResult(
        ViewInfo view,
        IReadOnlyList<long>? skippedElementIds = null,
        ZoomCorners? window = null)
    {
        View = view;
        // An empty list becomes null so the JSON omits it, the same as when no ids were given.
        SkippedElementIds = skippedElementIds is { Count: > 0 } ? skippedElementIds : null;
        // Identical corners span no area and are reported as no window.
        Window = window is { } w && w.First != w.Second ? new WindowInfo(w) : null;
    }

    /// <summary>The active view after the change.</summary>
    [JsonPropertyName("view")]
    public ViewInfo View { get; }

    /// <summary>
    /// Element ids that were ignored because no element exists for them; the remaining elements are used
    /// regardless. Omitted when every id resolved.
    /// </summary>
    [JsonPropertyName("skippedElementIds")]
    public IReadOnlyList<long>? SkippedElementIds { get; }

    /// <summary>The zoom window as two opposite corners; omitted when there is none or both corners coincide.</summary>
    [JsonPropertyName("window")]
    public WindowInfo? Window { get; }
}
