using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// One request to <c>snapshot_view</c>: which view to capture (omit it to use the active one)
    /// and how wide the picture should be.
    /// </summary>
    internal sealed class SnapshotArguments : McpDocumentArguments
    {
        /// <summary>The width of a snapshot when the request does not name one.</summary>
        public const int DefaultWidth = 1600;

        /// <summary>The narrowest picture a request may ask for: below this a drawing is unreadable.</summary>
        public const int MinWidth = 256;

        /// <summary>The widest picture a request may ask for.</summary>
        public const int MaxWidth = 8000;

        /// <summary>
        /// The name or id of the view to capture. Omit it to use the active view.
        /// </summary>
        [JsonPropertyName("view")]
        public string View { get; set; }

        /// <summary>The picture's width in pixels. The height follows the shape of the area.</summary>
        [JsonPropertyName("width")]
        public int? Width { get; set; }

        /// <summary>
        /// What the picture covers: "visible" is the part showing on screen, "whole" is the
        /// complete view. Omit to get the visible part (see <see cref="SnapshotArea"/>).
        /// </summary>
        [JsonPropertyName("area")]
        public string Area { get; set; }

        /// <summary>The width the picture is taken at, with the default filled in.</summary>
        public int EffectiveWidth
        {
            // Width is only filled in here; the range check lives in Validate and is not repeated.
            get { return Width ?? DefaultWidth; }
        }

        /// <summary>
        /// The area as a <see cref="SnapshotArea"/>, defaulting to the visible part.
        /// </summary>
        /// <exception cref="McpInvalidParamsException">The area is neither "visible" nor "whole".</exception>
        public SnapshotArea ParseArea()
        {
            // Only a missing area defaults to visible; an empty or blank one is trimmed and then
            // rejected below.
            if (Area == null)
            {
                return SnapshotArea.Visible;
            }

            string text = Area.Trim();
            if (string.Equals(text, "visible", System.StringComparison.OrdinalIgnoreCase))
            {
                return SnapshotArea.Visible;
            }

            if (string.Equals(text, "whole", System.StringComparison.OrdinalIgnoreCase))
            {
                return SnapshotArea.Whole;
            }

            throw new McpInvalidParamsException("Argument 'area' must be 'visible' or 'whole'.");
        }

        public void Validate()
        {
            // A blank view is refused instead of being taken as the active view, since only
            // leaving it out means that.
            if (View != null && View.Trim().Length == 0)
            {
                throw new McpInvalidParamsException(
                    "Argument 'view' must be the name or the id of a view; leave it out for the active view.");
            }

            // A null width makes both lifted comparisons false, so a missing width passes and the
            // default of 1600 applies.
            if (Width < MinWidth || Width > MaxWidth)
            {
                throw new McpInvalidParamsException(
                    "Argument 'width' must be a whole number from " + MinWidth + " to " + MaxWidth + " pixels.");
            }

            // Called only for its exception, so a bad area fails validation before any capture
            // starts.
            ParseArea();
        }
    }
}
