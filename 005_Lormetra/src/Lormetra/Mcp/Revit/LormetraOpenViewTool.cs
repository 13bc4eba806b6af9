/*
 * Opens a view and makes it active in Revit. ResolveActive supplies both the UI document and the
 * document, and OpenableViews gives the views that may be opened. ViewMatcher.Find picks the
 * candidate matching the given name or id, and that candidate is mapped back to its View by id.
 * The view is activated, and the reply combines a sentence with its name, type and id with the
 * structure from ViewNavigation.Finish.
 */
using System.Linq;
using Lormetra.Mcp.Tools;
using Autodesk.Revit.DB;

namespace Lormetra.Mcp.Revit
{
    internal sealed class LormetraOpenViewTool : McpTool<OpenViewArguments>
    {
        public const string Name = "lormetra_open_view";

        public LormetraOpenViewTool() : base(new Protocol.ToolDefinition(Name,
            "Open a view",
            "Opens a view in Revit and makes it the active view: a plan, section, elevation, 3D view, sheet or schedule. " +
            "Pass the view name exactly as the user sees it in the Project Browser (or the view id). To find the right view first, use " +
            LormetraListViewsTool.Name + ". Changes only what is shown on screen, not the model. Works in the active document.",
            "{\"type\":\"object\",\"properties\":{\"view\":{\"type\":\"string\",\"description\":\"Name of the view as shown in the Project Browser, or its element id.\"}," +
            "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}},\"required\":[\"view\"]}",
            ViewNavigation.Annotations, null, false)) { }

        protected override Protocol.ToolCallResult Execute(OpenViewArguments arguments, McpToolContext context)
        {
            RevitToolContext revit = context as RevitToolContext ?? throw new System.InvalidOperationException(Name + " runs only inside Revit.");
            (Autodesk.Revit.UI.UIDocument ui, Document document) = ViewNavigation.ResolveActive(revit, arguments.Document);
            View[] views = ViewNavigation.OpenableViews(document);
            // Candidates are built from this same views array, so the id Find returns identifies a
            // View in it.
            ViewCandidate found = ViewMatcher.Find(views.Select(ViewNavigation.Candidate).ToArray(), arguments.View);
            View view = views.First(v => RevitIds.ToLong(v.Id) == found.Id);

            // Activation happens before Describe, so the reply reports the view that was actually
            // opened.
            ViewNavigation.Activate(ui, view);

            ViewInfo info = ViewNavigation.Describe(view);
            return Protocol.ToolCallResult.Structured(
                string.Format("Opened view '{0}' ({1}, id {2}).", info.Name, info.ViewType, info.Id),
                ViewNavigation.Finish(ui, null));
        }
    }
}
