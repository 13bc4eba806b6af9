using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// The arguments of a request to change the Revit window: the action and an optional
    /// position and size.
    /// </summary>
    internal sealed class StageWindowArguments
    {
        /// <summary>
        /// The values are taken as sent; nothing here checks the action or the ranges of the
        /// numbers.
        /// </summary>
        [JsonPropertyName("action")]
        public string Action { get; set; }

        [JsonPropertyName("width")]
        public int? Width { get; set; }

        [JsonPropertyName("height")]
        public int? Height { get; set; }

        [JsonPropertyName("x")]
        public int? X { get; set; }

        [JsonPropertyName("y")]
        public int? Y { get; set; }
    }
}
