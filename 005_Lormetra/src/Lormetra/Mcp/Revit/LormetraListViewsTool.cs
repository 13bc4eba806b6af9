/*
 * Lists the openable views of one document. It turns each view from ViewNavigation.OpenableViews
 * into a ViewCandidate and leaves the type and name filtering and the limit to ViewList.Build. The
 * call returns both a text rendering and the structured result. Argument checks are handed to
 * ListViewsArguments itself through the Validate override. Running outside a RevitToolContext
 * throws InvalidOperationException.
 */
using System.Linq;
using Lormetra.Mcp.Tools;
using Autodesk.Revit.DB;

namespace Lormetra.Mcp.Revit
{
    internal sealed class LormetraListViewsTool : McpTool<ListViewsArguments>
    {
        public const string Name = "lormetra_list_views";

        public LormetraListViewsTool() : base(new Protocol.ToolDefinition(Name,
            "List views",
            "Lists the views of a Revit document that can be opened (plans, sections, elevations, 3D views, sheets, schedules) with name, type and id, " +
            "sorted by name. Filter with 'type' (a part of the type name: ThreeD or 3D, FloorPlan, CeilingPlan, Section, Elevation, DrawingSheet, Schedule, " +
            "...) and 'name' (a part of the name, any case). Big models have hundreds of views, so filter. The result also counts the views of each type in " +
            "the document. Use it to find what to pass to " + LormetraOpenViewTool.Name + ". Read-only.",
            "{\"type\":\"object\",\"properties\":{\"type\":{\"type\":\"string\",\"description\":\"Part of the view type name, any case, for example 3D, FloorPlan, Section, DrawingSheet.\"},\"name\":{\"type\":\"string\",\"description\":\"Part of the view name, any case.\"},\"limit\":{\"type\":\"integer\",\"description\":\"At most this many views, from 1 to 200. Defaults to 50.\"},\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}}}",
            new Protocol.ToolAnnotations(true, false, true), null, false)) { }

        /// <summary>
        /// Checking is left to the arguments' own Validate method rather than done here, so any
        /// rule on type, name or limit lives there.
        /// </summary>
        protected override void Validate(ListViewsArguments arguments) => arguments.Validate();

        protected override Protocol.ToolCallResult Execute(ListViewsArguments arguments, McpToolContext context)
        {
            RevitToolContext revit = context as RevitToolContext ?? throw new System.InvalidOperationException(Name + " runs only inside Revit.");
            Document document = revit.GetDocument(arguments.Document);
            // Build receives every openable view, not a pre-filtered set, so any per-type counts
            // it reports cover the whole document.
            ViewCandidate[] views = ViewNavigation.OpenableViews(document).Select(ViewNavigation.Candidate).ToArray();
            ViewListResult result = ViewList.Build(views, arguments.Type, arguments.Name, arguments.Limit);
            // The same result object serves as the structured content, and ViewList.Text renders
            // it as the readable text.
            return Protocol.ToolCallResult.Structured(ViewList.Text(result), result);
        }
    }
}
