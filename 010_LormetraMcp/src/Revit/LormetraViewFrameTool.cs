using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Remembers the shot of a view – which view, and what part of it is in the window – and opens
/// it again on that shot.
/// </summary>
/// <remarks>
/// <para>
/// Save records the active view and the corners of the part shown in the window. Restore
/// opens that view again and puts those corners back: only the view and the zoom are
/// restored, never the window, which is the user's.
/// </para>
/// </remarks>
internal sealed class LormetraViewFrameTool : McpTool<ViewFrameArguments>
{
    /// <summary>The stable name agents call the tool by.</summary>
    public const string Name = "lormetra_view_frame";

    // Nothing of it survives Revit closing; a recording is set up again at the start of a take.
    private readonly ViewFrameStore _frames = new();

    /// <summary>Defines the tool.</summary>
    public LormetraViewFrameTool()
        : base(new ToolDefinition(
            name: Name,
            title: "Save or restore a view frame",
            description:
                "action 'save' remembers the active view and the part of it shown in the window "
                + "under a name; action 'restore' opens that view again and shows the same part. "
                + "Use it to start every take of a screen recording from the same shot. Saved "
                + "frames are kept only until Revit is closed. Changes only what is shown on "
                + "screen, not the model. Works in the active document.",
            inputSchemaJson:
                "{\"type\":\"object\",\"properties\":{" +
                "\"action\":{\"type\":\"string\",\"enum\":[\"save\",\"restore\"],\"description\":\"save remembers the current shot, restore shows it again.\"}," +
                "\"name\":{\"type\":\"string\",\"description\":\"Name of the frame, for example intro.\"}," +
                "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}" +
                "},\"required\":[\"action\",\"name\"]}",
            annotations: ViewNavigation.Annotations))
    {
    }

    /// <inheritdoc />
    protected override void Validate(ViewFrameArguments arguments) => arguments.ParseAction();

    /// <inheritdoc />
    protected override ToolCallResult Execute(ViewFrameArguments arguments, McpToolContext context)
    {
        if (context is not RevitToolContext revit)
        {
            throw new InvalidOperationException("lormetra_view_frame runs only inside Revit.");
        }

        (UIDocument ui, Document document) = ViewNavigation.ResolveActive(revit, arguments.Document);
        // Validate already parsed the action, so here it is known to be save or restore.
        return arguments.ParseAction() == ViewFrameAction.Save
            ? Save(ui, document, arguments.Name)
            : Restore(ui, document, arguments.Name);
    }

    private ToolCallResult Save(UIDocument ui, Document document, string name)
    {
        UIView uiView = ViewNavigation.ActiveUiView(ui);
        View view = ui.ActiveView;
        // Frames are kept per document title, so two open documents may each hold a frame of the
        // same name; the view is kept as a number to outlive the ElementId object.
        _frames.Save(document.Title, name, new ViewFrame(
            RevitIds.ToLong(view.Id),
            ViewNavigation.GetCorners(ui, uiView)));

        ViewInfo info = ViewNavigation.Describe(view);
        return ToolCallResult.Structured(
            $"Saved frame '{name.Trim()}': view '{info.Name}'.",
            ViewNavigation.Finish(ui));
    }

    private ToolCallResult Restore(UIDocument ui, Document document, string name)
    {
        if (!_frames.TryGet(document.Title, name, out ViewFrame frame))
        {
            throw new McpInvalidParamsException(
                $"No frame named '{name.Trim()}' in '{document.Title}'. Save it first with "
                + "action 'save' (frames are forgotten when Revit closes).");
        }

        // The view may have been deleted since saving, or the id may now hold another kind of
        // element; both read as null.
        View? view = document.GetElement(RevitIds.ToElementId(frame.ViewId)) as View;
        // A template cannot be opened in the window, so an id that now resolves to one is treated
        // as gone.
        if (view is null || view.IsTemplate)
        {
            throw new McpInvalidParamsException(
                $"The view of frame '{name.Trim()}' no longer exists. Save the frame again.");
        }

        // The view is activated first because the corners apply to the active UI view, which
        // changes with it.
        ViewNavigation.Activate(ui, view);
        ViewNavigation.SetCorners(ui, ViewNavigation.ActiveUiView(ui), frame.Corners);

        ViewInfo info = ViewNavigation.Describe(view);
        return ToolCallResult.Structured(
            $"Restored frame '{name.Trim()}': view '{info.Name}'.",
            ViewNavigation.Finish(ui));
    }
}
