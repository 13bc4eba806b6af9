using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// The arguments of <see cref="Revit.LormetraListViewsTool"/>. Every filter is optional, so calling it with nothing
    /// at all is the "what can I open here?" call a model makes before it picks a view to open.
    /// </summary>
    internal sealed class ListViewsArguments : McpDocumentArguments
    {
        /// <summary>
        /// Keep only the views of this kind, such as "FloorPlan", "Section" or "Schedule".
        /// </summary>
        [JsonPropertyName("type")]
        public string? Type { get; set; }

        /// <summary>
        /// Keep only the views whose name contains this text, for when a model does not know the exact
        /// name, but roughly what it is looking for.
        /// </summary>
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>The most views to return.</summary>
        [JsonPropertyName("limit")]
        public int? Limit { get; set; }

        /// <summary>
        /// Only a given limit is checked; leaving it out is allowed and the range check does not
        /// apply.
        /// </summary>
        public void Validate()
        {
            // The bounds are inclusive, so 1 and 200 pass while 0, negatives and 201 are refused.
            if (Limit is { } limit && (limit < 1 || limit > ViewList.MaxLimit))
            {
                throw new McpInvalidParamsException($"Argument 'limit' must be a whole number from 1 to {ViewList.MaxLimit}.");
            }
        }
    }
}
