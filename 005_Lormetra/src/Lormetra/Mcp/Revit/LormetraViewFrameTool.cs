/*
 * Saves and restores named view frames, each a view id plus the window corners of the visible
 * part, in an in-memory ViewFrameStore keyed by document title and name. Execute resolves the UI
 * document and document and then dispatches on the action. Save reads the active view and its
 * corners. Restore looks up the frame, checks that its element is still a view and not a template,
 * activates that view and then sets the saved corners. Both paths return the text and
 * ViewNavigation.Finish's result for the UI document.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// Remembers a shot (the visible part of a view) under a name and shows it again later, so every
    /// take of a screen recording starts from the same crop.
    /// </summary>
    internal sealed class LormetraViewFrameTool : McpTool<ViewFrameArguments>
    {
        public const string Name = "lormetra_view_frame";

        // Frames live as long as the Revit session, not in a file.
        private readonly ViewFrameStore _frames = new ViewFrameStore();

        public LormetraViewFrameTool()
            : base(new ToolDefinition(
                name: Name,
                title: "Save or restore a view frame",
                description: "action 'save' remembers the active view and the part of it shown in "
                    + "the window under a name; action 'restore' opens that view again and shows the "
                    + "same part. Use it to start every take of a screen recording from the same "
                    + "shot. Saved frames are kept only until Revit is closed. Changes only what is "
                    + "shown on screen, not the model. Works in the active document.",
                inputSchemaJson: "{\"type\":\"object\",\"properties\":{"
                    + "\"action\":{\"type\":\"string\",\"enum\":[\"save\",\"restore\"],\"description\":\"save remembers the current shot, restore shows it again.\"},"
                    + "\"name\":{\"type\":\"string\",\"description\":\"Name of the frame, for example intro.\"},"
                    + "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}"
                    + "},\"required\":[\"action\",\"name\"]}",
                annotations: ViewNavigation.Annotations))
        {
        }

        protected override void Validate(ViewFrameArguments arguments)
        {
            // ParseAction is called again in Execute; calling it here rejects an unknown action
            // before any document is resolved.
            arguments.ParseAction();
        }

        protected override ToolCallResult Execute(ViewFrameArguments arguments, McpToolContext context)
        {
            var revit = context as RevitToolContext
                ?? throw new InvalidOperationException("lormetra_view_frame runs only inside Revit.");
            (UIDocument ui, Document document) = ViewNavigation.ResolveActive(revit, arguments.Document);

            // Any action other than Save goes to Restore; only the two values in the schema are
            // expected here.
            return arguments.ParseAction() == ViewFrameAction.Save
                ? Save(ui, document, arguments.Name)
                : Restore(ui, document, arguments.Name);
        }

        private ToolCallResult Save(UIDocument ui, Document document, string name)
        {
            // The corners are taken from the UIView of the view the UI document shows.
            UIView view = ViewNavigation.ActiveUiView(ui);
            View active = ui.ActiveView;
            // The view id is stored as a long and converted back to an ElementId on restore.
            _frames.Save(document.Title, name, new ViewFrame(
                RevitIds.ToLong(active.Id), ViewNavigation.GetCorners(ui, view)));

            ViewInfo described = ViewNavigation.Describe(active);
            return ToolCallResult.Structured(
                "Saved frame '" + name.Trim() + "': view '" + described.Name + "'.",
                ViewNavigation.Finish(ui, null));
        }

        private ToolCallResult Restore(UIDocument ui, Document document, string name)
        {
            // A missing key means the frame was never saved for this document title and name.
            if (!_frames.TryGet(document.Title, name, out ViewFrame frame))
            {
                throw new McpInvalidParamsException("No frame named '" + name.Trim() + "' in '"
                    + document.Title + "'. Save it first with action 'save' (frames are forgotten when Revit closes).");
            }
            // The cast yields null when the element is missing or is not a view; either case is
            // reported as a view that no longer exists.
            var view = document.GetElement(RevitIds.ToElementId(frame.ViewId)) as View;
            if (view == null || view.IsTemplate)
            {
                throw new McpInvalidParamsException("The view of frame '" + name.Trim()
                    + "' no longer exists. Save the frame again.");
            }

            // Activation comes first so that ActiveUiView returns the restored view's UIView
            // before the corners are applied to it.
            ViewNavigation.Activate(ui, view);
            ViewNavigation.SetCorners(ui, ViewNavigation.ActiveUiView(ui), frame.Corners);

            ViewInfo described = ViewNavigation.Describe(view);
            return ToolCallResult.Structured(
                "Restored frame '" + name.Trim() + "': view '" + described.Name + "'.",
                ViewNavigation.Finish(ui, null));
        }
    }
}
