/*
 * Shared helpers for tools that change the on-screen view without changing the model.
 * ResolveActive ties a requested document to the active UI document, and OpenableViews and
 * Activate find and switch views. ActiveUiView, GetCorners and SetCorners read and set the zoom
 * rectangle of the active view's drawing area. Finish packages the resulting view and zoom for the
 * reply. Failures surface as McpErrorException codes for no open document, a document that is not
 * the active one, or a view without a drawing area.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Screen-only camera changes shared by the navigation verbs.
/// </summary>
internal static class ViewNavigation
{
    public const string ToolHint =
        "Changes only what is shown on screen, not the model. Works in the active document.";

    /// <summary>
    /// The named arguments match only the lower-case bool constructor, so openWorldHint takes its
    /// default of false.
    /// </summary>
    public static ToolAnnotations Annotations => new(
        readOnlyHint: false,
        destructiveHint: false,
        idempotentHint: true);

    public static (UIDocument Ui, Document Document) ResolveActive(
        RevitToolContext revit,
        string? documentTitle)
    {
        var ui = revit.UiApplication.ActiveUIDocument
                 ?? throw new McpErrorException(
                     McpErrorCodes.NoActiveDocument,
                     "No active document. Ask the user to open a model.");
        var document = revit.GetDocument(documentTitle);
        // The title lookup may return another open document; navigation then fails with
        // InvalidParams naming both titles instead of acting on a background document.
        if (!document.Equals(ui.Document))
        {
            throw new McpInvalidParamsException(
                $"Navigation works only in the active document ('{ui.Document.Title}'). " +
                $"Ask the user to switch to '{document.Title}'.");
        }
        return (ui, document);
    }

    public static View[] OpenableViews(Document document)
    {
        // Drops view templates and the project browser, system browser and internal view types;
        // every other view counts as openable.
        return new FilteredElementCollector(document).OfClass(typeof(View)).Cast<View>()
            .Where(v => !v.IsTemplate
                        && v.ViewType != ViewType.ProjectBrowser
                        && v.ViewType != ViewType.SystemBrowser
                        && v.ViewType != ViewType.Internal)
            .ToArray();
    }

    public static ViewCandidate Candidate(View view) =>
        new(view.Id.ToLong(), view.Name, view.ViewType.ToString());

    /// <summary>
    /// The open drawing area of the active view, matched by view id.
    /// </summary>
    public static UIView ActiveUiView(UIDocument ui)
    {
        var active = ui.ActiveView;
        foreach (var candidate in ui.GetOpenUIViews())
        {
            if (candidate.ViewId.Equals(active.Id))
            {
                return candidate;
            }
        }
        // Reached when no open UIView shows the active view; the message steers the user towards
        // opening a graphical view.
        throw new McpInvalidParamsException(
            $"The active view '{active.Name}' ({active.ViewType}) has no drawing area to zoom. " +
            "Open a plan, section or 3D view first (lormetra_open_view).");
    }

    public static void Activate(UIDocument ui, View view)
    {
        // The view is already active, so no switch is requested.
        if (ui.ActiveView.Id.Equals(view.Id))
        {
            return;
        }
        ui.ActiveView = view;
        // Reads ActiveView back because the assignment can leave another view active; that case
        // becomes InternalError with a hint about an open dialog.
        if (!ui.ActiveView.Id.Equals(view.Id))
        {
            throw new McpErrorException(
                McpErrorCodes.InternalError,
                $"Revit did not open the view '{view.Name}'. Ask the user whether a dialog is open.");
        }
    }

    public static ZoomCorners GetCorners(UIDocument ui, UIView uiView)
    {
        // Refreshes first so the corners read match what is currently drawn.
        ui.RefreshActiveView();
        return ReadCorners(uiView);
    }

    /// <summary>
    /// Zooms to the rectangle, refreshes the view, then zooms to the same
    /// rectangle again.
    /// </summary>
    public static void SetCorners(UIDocument ui, UIView uiView, ZoomCorners corners)
    {
        uiView.ZoomAndCenterRectangle(ToXyz(corners.First), ToXyz(corners.Second));
        ui.RefreshActiveView();
        uiView.ZoomAndCenterRectangle(ToXyz(corners.First), ToXyz(corners.Second));
    }

    private static ZoomCorners ReadCorners(UIView uiView)
    {
        var corners = uiView.GetZoomCorners();
        // GetZoomCorners yields two opposite corners, mapped to First and Second in that order.
        return new ZoomCorners(ToPoint(corners[0]), ToPoint(corners[1]));
    }

    public static NavigationResult Finish(
        UIDocument ui,
        IReadOnlyList<long>? skippedElementIds = null)
    {
        // Unlike ActiveUiView, this does not throw when the active view has no drawing area;
        // corners then stays null in the result.
        ui.RefreshActiveView();
        var active = ui.ActiveView;
        ZoomCorners? corners = null;
        foreach (var uiView in ui.GetOpenUIViews())
        {
            if (uiView.ViewId.Equals(active.Id))
            {
                corners = ReadCorners(uiView);
                break;
            }
        }
        return new NavigationResult(Describe(active), skippedElementIds, corners);
    }

    public static ViewInfo Describe(View view) =>
        new(view.Id.ToLong(), view.Name, view.ViewType.ToString());

    public static ZoomPoint ToPoint(XYZ point) => new(point.X, point.Y, point.Z);

    /// <summary>
    /// X, Y and Z are copied unchanged in both directions, so corners pass through ZoomCorners
    /// without conversion.
    /// </summary>
    private static XYZ ToXyz(ZoomPoint point) => new(point.X, point.Y, point.Z);
}
