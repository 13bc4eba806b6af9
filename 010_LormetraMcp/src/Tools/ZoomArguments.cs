using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// Arguments of <see cref="Revit.LormetraZoomToElementsTool"/>. Zooming on elements changes nothing in the model:
    /// it moves the active view only.
    /// </summary>
    internal sealed class ZoomToElementsArguments : McpDocumentArguments
    {
        /// <summary>
        /// Most elements one call will frame.
        /// </summary>
        public const int MaxElementIds = 1000;

        /// <summary>
        /// The elements to frame, as the ids lormetra_query, lormetra_get_selection and lormetra_place_family report.
        /// When this is absent the elements currently selected are framed instead.
        /// </summary>
        [JsonPropertyName("elementIds")]
        public long[]? ElementIds { get; set; }

        /// <summary>
        /// How tightly to frame the elements, against the view's current scale: 2 presents them at twice
        /// that scale, 0.5 at half. Leaving this out frames them snugly.
        /// </summary>
        [JsonPropertyName("scale")]
        public double? Scale { get; set; }

        /// <summary>Checks what can be checked without a document, which both the tool and a test need.</summary>
        public void Validate()
        {
            // An empty array is refused rather than read as "frame the selection", because only an
            // absent array means the selection.
            if (ElementIds is { Length: 0 })
            {
                throw new McpInvalidParamsException("Argument 'elementIds' must not be empty; leave it out to use the current selection.");
            }
            // Example: 1000 ids pass and 1001 are refused; the limit counts ids as sent,
            // duplicates included.
            if (ElementIds is { Length: > MaxElementIds })
            {
                throw new McpInvalidParamsException($"Argument 'elementIds' may hold at most {MaxElementIds} ids.");
            }
            // Scale is checked last, so a bad id list is reported ahead of a bad scale.
            ZoomMath.CheckScale(Scale);
        }
    }

    /// <summary>
    /// Arguments of <see cref="Revit.LormetraZoomTool"/>.
    /// </summary>
    internal sealed class ZoomArguments : McpDocumentArguments
    {
        /// <summary>
        /// The amount to zoom by. Above 1 zooms in and makes the model larger on screen; below 1 zooms out
        /// and makes it smaller.
        /// </summary>
        [JsonPropertyName("factor")]
        [JsonRequired]
        public double Factor { get; set; }

        /// <summary>Checks what can be checked without a document, which both the tool and a test need.</summary>
        public void Validate() => ZoomMath.CheckFactor(Factor);
    }
}
