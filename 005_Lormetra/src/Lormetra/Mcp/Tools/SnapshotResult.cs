using System.Globalization;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools
{
    internal sealed class SnapshotResult
    {
        public SnapshotResult(
            string path, ViewInfo view, SnapshotArea area, int widthPixels, int heightPixels, long bytes)
        {
            Path = path;
            View = view;
            // Any area other than Whole is written as "visible", matching the two values ParseArea
            // accepts.
            Area = area == SnapshotArea.Whole ? "whole" : "visible";
            WidthPixels = widthPixels;
            HeightPixels = heightPixels;
            Bytes = bytes;
        }

        /// <summary>The file the picture was written to, as an absolute path.</summary>
        [JsonPropertyName("path")]
        public string Path { get; }

        /// <summary>The view that was exported.</summary>
        [JsonPropertyName("view")]
        public ViewInfo View { get; }

        /// <summary>"visible" or "whole": how much of the view the picture covers.</summary>
        [JsonPropertyName("area")]
        public string Area { get; }

        /// <summary>The picture's width in pixels.</summary>
        [JsonPropertyName("widthPixels")]
        public int WidthPixels { get; }

        /// <summary>The picture's height in pixels.</summary>
        [JsonPropertyName("heightPixels")]
        public int HeightPixels { get; }

        /// <summary>The size of the file on disk.</summary>
        [JsonPropertyName("bytes")]
        public long Bytes { get; }

        /// <summary>
        /// The confirmation an agent can read to the user: the file and what it came from.
        /// </summary>
        /// <remarks>
        /// The closing sentences tell the reader that the drawing belongs to the Revit user,
        /// stays on their computer, and is deleted on its own.
        /// </remarks>
        public static string Text(SnapshotResult result, SnapshotLimits limits)
        {
            // Sizes are whole-number divided: 1536 bytes shows as 1 KB, and 200 MB of limit shows
            // as 200. The age prints with no decimals, so 24 hours reads "24".
            return "Snapshot of view '" + result.View.Name + "' (" + result.View.ViewType + "): " +
                result.Path + " " +
                string.Format(CultureInfo.InvariantCulture,
                    "({0} x {1} pixels, {2} KB). Open the file with your image reader. ",
                    result.WidthPixels, result.HeightPixels, result.Bytes / 1024) +
                "The picture shows drawings of the user's project and stays on this computer; " +
                "it is deleted automatically (at most " +
                limits.MaxCount.ToString(CultureInfo.InvariantCulture) + " snapshots, " +
                limits.MaxAge.TotalHours.ToString("0", CultureInfo.InvariantCulture) + " hours, " +
                (limits.MaxTotalBytes / 1048576).ToString(CultureInfo.InvariantCulture) +
                " MB, and when Revit closes).";
        }
    }
}
