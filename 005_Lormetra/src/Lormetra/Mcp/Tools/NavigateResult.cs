using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools
{
    /// <summary>A corner point of a zoom window, as reported.</summary>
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

    /// <summary>The rectangle a <c>window</c> argument resolved to, reported so the caller sees how the view moved.</summary>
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

    /// <summary>What navigation reports: the view it left and any elements it skipped.</summary>
    internal sealed class NavigationResult
    {
        public NavigationResult(
            ViewInfo view,
            IReadOnlyList<long> skippedElementIds = null,
            ZoomCorners? window = null)
        {
            View = view;
            SkippedElementIds = skippedElementIds is { Count: > 0 } ? skippedElementIds : null;
            // A window whose two corners are equal is not reported, as if no window was given.
            Window = window is { } w && w.First != w.Second ? new WindowInfo(w) : null;
        }

        [JsonPropertyName("view")]
        public ViewInfo View { get; }

        /// <summary>Element ids that were left out of the framing. Null when nothing was left out.</summary>
        [JsonPropertyName("skippedElementIds")]
        public IReadOnlyList<long> SkippedElementIds { get; }

        /// <summary>The rectangle the view was set to, reported when a <c>window</c> argument framed it.</summary>
        [JsonPropertyName("window")]
        public WindowInfo Window { get; }
    }
}
