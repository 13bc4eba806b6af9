/*
 * Gives an MCP client a Revit tool that zooms the active view so that chosen elements fill the
 * window. Execute takes ids from the arguments or from the current selection and keeps only the
 * elements the active view shows that have a bounding box. It turns each kept box into its eight
 * corners in model coordinates. ZoomMath.Frame fits a window to those points along the view's
 * right and up directions, with the requested margin, and ViewNavigation.SetCorners applies it.
 * Ids that could not be used are returned as unseen instead of failing the call.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// Zooms the active view to named elements: the window boundary the user works with is set so
    /// that they fill it. Only what is visible in the view is used; hidden elements are skipped
    /// with a note instead of failing the whole call.
    /// </summary>
    internal sealed class LormetraZoomToElementsTool : McpTool<ZoomToElementsArguments>
    {
        public const string Name = "lormetra_zoom_to_elements";

        public LormetraZoomToElementsTool()
            : base(new ToolDefinition(
                Name,
                "Zoom to elements",
                "Zooms the active view so that the given elements fill the window. Without 'elementIds' the "
                    + "elements the user has selected are used. Elements that are not visible in the active "
                    + "view are skipped and listed in the result. 'scale' adds room around the elements "
                    + "(1 is tight, 2 shows twice as much). Changes only what is shown on screen, not the "
                    + "model. Works in the active document.",
                "{\"type\":\"object\",\"properties\":{" +
                      "\"elementIds\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"},\"description\":\"Element ids to show. Defaults to the current selection.\"}," +
                      "\"scale\":{\"type\":\"number\",\"description\":\"Room around the elements, from 1 (tight, default) to 20.\"}," +
                      "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}" +
                    "}}",
                ViewNavigation.Annotations,
                null,
                false))
        {
        }

        protected override void Validate(ZoomToElementsArguments arguments)
        {
            arguments.Validate();
        }

        protected override ToolCallResult Execute(ZoomToElementsArguments arguments, McpToolContext context)
        {
            var host = context as RevitToolContext
                ?? throw new System.InvalidOperationException("lormetra_zoom_to_elements runs only inside Revit.");
            (Autodesk.Revit.UI.UIDocument ui, Document document) = ViewNavigation.ResolveActive(host, arguments.Document);
            Autodesk.Revit.UI.UIView uiView = ViewNavigation.ActiveUiView(ui);
            Autodesk.Revit.DB.View view = ui.ActiveView;

            // Explicit ids take precedence. The selection is read only when elementIds is absent.
            long[] ids = arguments.ElementIds
                ?? System.Linq.Enumerable.ToArray(
                    System.Linq.Enumerable.Select(ui.Selection.GetElementIds(), RevitIds.ToLong));
            if (ids.Length == 0)
            {
                throw new McpInvalidParamsException(
                    "Nothing to zoom to: pass 'elementIds' or ask the user to select elements.");
            }

            // Duplicate ids collapse in this set, but ids.Length in the messages still counts them
            // as given.
            var targets = new System.Collections.Generic.HashSet<ElementId>(
                System.Linq.Enumerable.Select(ids, RevitIds.ToElementId));
            var corners = new List<ZoomPoint>();
            var shown = new System.Collections.Generic.HashSet<long>();
            foreach (Element element in new FilteredElementCollector(document, view.Id)
                .WherePasses(new ElementIdSetFilter(targets)))
            {
                // A null view argument asks for the model bounding box. Elements without one are
                // skipped and so end up reported as unseen.
                BoundingBoxXYZ box = element.get_BoundingBox(null);
                if (box == null)
                {
                    continue;
                }

                shown.Add(RevitIds.ToLong(element.Id));
                // All eight box corners are mapped through the box transform into model
                // coordinates, so a rotated or transformed box is framed by its true extent. Two
                // usable elements give 16 points.
                foreach (double x in new[] { box.Min.X, box.Max.X })
                {
                    foreach (double y in new[] { box.Min.Y, box.Max.Y })
                    {
                        foreach (double z in new[] { box.Min.Z, box.Max.Z })
                        {
                            corners.Add(ViewNavigation.ToPoint(box.Transform.OfPoint(new XYZ(x, y, z))));
                        }
                    }
                }
            }

            // The call fails only when no element gave any corner. A partial match still zooms.
            if (corners.Count == 0)
            {
                throw new McpInvalidParamsException(
                    $"None of the {ids.Length} elements can be shown in the active view '{view.Name}' "
                        + "(not visible there, or no geometry). Open a view that shows them (lormetra_open_view).");
            }

            // The scale is checked before framing, so an out-of-range value fails before the view
            // changes.
            ZoomCorners frame = ZoomMath.Frame(
                corners,
                ViewNavigation.ToPoint(view.RightDirection),
                ViewNavigation.ToPoint(view.UpDirection),
                ZoomMath.CheckScale(arguments.Scale));
            ViewNavigation.SetCorners(ui, uiView, frame);
            // Lists every given id the loop did not use: ids the view does not show and elements
            // without a bounding box.
            long[] unseen = System.Linq.Enumerable.ToArray(
                System.Linq.Enumerable.Where(ids, id => !shown.Contains(id)));
            ViewInfo info = ViewNavigation.Describe(view);
            string text = $"Zoomed view '{info.Name}' to {shown.Count} element(s).";
            if (unseen.Length > 0)
            {
                text += $" Skipped {unseen.Length} element(s) not visible in this view.";
            }

            return ToolCallResult.Structured(text, ViewNavigation.Finish(ui, unseen));
        }
    }
}
