using System.Text.Json.Serialization;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// Arguments of <see cref="Revit.LormetraOpenViewTool"/>: the document and the view to open in it.
    /// </summary>
    internal sealed class OpenViewArguments : McpDocumentArguments
    {
        /// <summary>
        /// The view to open, either its name as Revit shows it in the Project Browser or the element id
        /// lormetra_list_views reported for it. Required. A name wins over an id when one view is both, so an
        /// id never shadows a name.
        /// </summary>
        [JsonPropertyName("view")]
        [JsonRequired]
        public string View { get; set; } = string.Empty;
    }
}
