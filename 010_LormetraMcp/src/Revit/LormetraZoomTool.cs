/*
 * Gives an MCP client a Revit tool that zooms the active view in or out by a factor. Execute reads
 * the current window corners of the active view, scales them with ZoomMath.Scale about their
 * centre, and writes them back with ViewNavigation.SetCorners before describing the view.
 */
using System.Globalization;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// Zooms the active view in or out around its centre. The window boundary the user works with
    /// in Revit is in model units, so zooming is scaling it about the centre.
    /// </summary>
    internal sealed class LormetraZoomTool : McpTool<ZoomArguments>
    {
        public const string Name = "lormetra_zoom";

        public LormetraZoomTool()
            : base(new ToolDefinition(
                Name,
                "Zoom the view",
                "Zooms the active view in (factor above 1) or out (factor below 1) around the center of "
                    + "the window. Factor 2 shows half as much, 0.5 shows twice as much. Changes only what "
                    + "is shown on screen, not the model. Works in the active document.",
                "{\"type\":\"object\",\"properties\":{" +
                      "\"factor\":{\"type\":\"number\",\"description\":\"Zoom factor from 0.05 to 20: above 1 zooms in, below 1 zooms out.\"}," +
                      "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}" +
                    "},\"required\":[\"factor\"]}",
                ViewNavigation.Annotations,
                null,
                false))
        {
        }

        protected override void Validate(ZoomArguments arguments)
        {
            // The arguments check themselves before Execute runs.
            arguments.Validate();
        }

        protected override ToolCallResult Execute(ZoomArguments arguments, McpToolContext context)
        {
            var host = context as RevitToolContext
                ?? throw new System.InvalidOperationException("lormetra_zoom runs only inside Revit.");
            // Only the UI document is needed, because the zoom works on window corners and not on
            // the model.
            var (ui, _) = ViewNavigation.ResolveActive(host, arguments.Document);
            Autodesk.Revit.UI.UIView uiView = ViewNavigation.ActiveUiView(ui);
            // The corners are read and written back to the same UI view, so the zoom stays centred
            // on what the user sees now.
            ViewNavigation.SetCorners(
                ui,
                uiView,
                ZoomMath.Scale(ViewNavigation.GetCorners(ui, uiView), arguments.Factor));
            ViewInfo info = ViewNavigation.Describe(ui.ActiveView);
            // A factor of exactly 1 is reported as "in", although the window keeps its size.
            string how = arguments.Factor >= 1 ? "in" : "out";
            return ToolCallResult.Structured(
                $"Zoomed {how} view '{info.Name}' by factor "
                    + $"{arguments.Factor.ToString("0.##", CultureInfo.InvariantCulture)}.",
                ViewNavigation.Finish(ui, null));
        }
    }
}
