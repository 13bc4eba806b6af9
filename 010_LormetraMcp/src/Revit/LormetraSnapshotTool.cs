using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Writes a PNG of a Revit view to disk and returns its path.
/// </summary>
/// <remarks>
/// <para>
/// The agent can read a view and act on it, but it cannot look at one. This tool writes the
/// picture to a file, and the agent's own tools open that file the way they open anything
/// else on disk.
/// </para>
/// <para>
/// A path rather than inline base64 keeps the picture out of the agent's context window. The
/// cost is that the agent and the MCP server must share a filesystem.
/// </para>
/// <para>
/// Image export must run on the Revit thread – the same dispatcher Validate and Execute run on.
/// </para>
/// </remarks>
internal sealed class LormetraSnapshotTool : McpTool<SnapshotArguments>
{
    /// <summary>The stable name agents call the tool by.</summary>
    public const string Name = "lormetra_snapshot";

    private readonly SnapshotStore _store;
    private readonly SnapshotLimits _limits;

    /// <summary>
    /// Defines the tool.
    /// </summary>
    /// <param name="store">Where the picture is written.</param>
    /// <param name="limits">The snapshot limits the answer reports.</param>
    /// <exception cref="ArgumentNullException"><paramref name="store"/> or <paramref name="limits"/> is <see langword="null"/>.</exception>
    public LormetraSnapshotTool(SnapshotStore store, SnapshotLimits limits)
        : base(new ToolDefinition(
            name: Name,
            title: "Snapshot of a view",
            description:
                "Saves a picture (PNG) of a Revit view to a file and returns its path, so you "
                + "can look at the result of your actions or at a drawing: open the file with "
                + "your image reader. By default it pictures what the Revit window shows now "
                + "(the active view, the visible part). Pass 'view' (name or id) to picture "
                + "another view without opening it, and area 'whole' to fit the whole view. "
                + "The picture has only the view: no ribbon, palettes, ViewCube or cursor. It "
                + "does not change the model or the screen. The file shows drawings of the "
                + "user's project, so do not copy it elsewhere; old snapshots are deleted "
                + "automatically (20 snapshots, 24 hours, 200 MB, and when Revit closes). "
                + "Schedules and some other views may not support image export.",
            inputSchemaJson:
                "{\"type\":\"object\",\"properties\":{" +
                "\"view\":{\"type\":\"string\",\"description\":\"Name of the view as shown in the Project Browser, or its element id. Defaults to the active view.\"}," +
                "\"width\":{\"type\":\"integer\",\"minimum\":256,\"maximum\":8000"
                    + ",\"description\":\"Width of the picture in pixels. Defaults to 1600.\"}," +
                "\"area\":{\"type\":\"string\",\"enum\":[\"visible\",\"whole\"],\"description\":\"'visible' (default): what the window shows now, only for the active view. 'whole': the whole view fitted into the picture.\"}," +
                "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}" +
                "}}",
            annotations: new ToolAnnotations(
                readOnlyHint: false,
                destructiveHint: false,
                idempotentHint: false)))
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _limits = limits ?? throw new ArgumentNullException(nameof(limits));
    }

    /// <inheritdoc />
    protected override void Validate(SnapshotArguments arguments) => arguments.Validate();

    /// <inheritdoc />
    /// <remarks>
    /// The options are handed a path without the extension; the store completes it to the
    /// file Revit wrote, and that path is what the tool reports.
    /// </remarks>
    protected override ToolCallResult Execute(SnapshotArguments arguments, McpToolContext context)
    {
        if (context is not RevitToolContext revit)
        {
            throw new InvalidOperationException("lormetra_snapshot runs only inside Revit.");
        }

        SnapshotArea area = arguments.ParseArea();
        UIDocument? activeDocument = revit.UiApplication.ActiveUIDocument;
        (Document document, View view) = FindView(revit, arguments);
        // The active view counts only if it belongs to the same document; the same element id can
        // occur in two open documents.
        bool isActive = activeDocument is not null
            && activeDocument.Document.Equals(document)
            && activeDocument.ActiveView.Id.Equals(view.Id);

        // Checked before anything is written, so a refused call leaves no file in the store.
        if (area == SnapshotArea.Visible && !isActive)
        {
            throw new McpInvalidParamsException(
                "Area 'visible' pictures what the window shows, so it needs the active view, and '"
                + view.Name + "' is not active. Use area 'whole' to picture this view without "
                + "opening it, or open it first with lormetra_open_view.");
        }

        // Old snapshots are cleared before the new one is named, so the new file is never among
        // those removed.
        _store.CleanExpired();
        string basePath = _store.NewBasePath();
        ImageExportOptions options = CreateOptions(basePath, arguments.EffectiveWidth, area, isActive, view);

        // Only 'visible' reads the window's frame; 'whole' and other views are drawn from the
        // model and need no refresh.
        if (area == SnapshotArea.Visible)
        {
            // Without the refresh the export may read the frame Revit last painted, which
            // can be a frame old when the agent has just changed something.
            activeDocument!.RefreshActiveView();
        }

        string path;
        int width;
        int height;
        SnapshotResult result;

        // Only Revit's own exceptions become a tool error the agent can act on; anything else
        // propagates as a failure of the call.
        try
        {
            document.ExportImage(options);
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException error)
        {
            return ToolCallResult.Error(
                $"Revit could not export the view '{view.Name}' ({view.ViewType}) as an image: "
                + $"{error.Message} Schedules and some other views cannot be exported; try a "
                + "plan, section, elevation, 3D view or sheet.");
        }

        // The extension is Revit's to add, so the store resolves the base path to the file
        // Revit actually wrote.
        path = _store.Complete(basePath);
        (width, height) = ReadSize(path);
        // The byte count comes from the file on disk, like the width and height, so it matches
        // what the agent will open.
        result = new SnapshotResult(
            path: path,
            view: ViewNavigation.Describe(view),
            area: area,
            widthPixels: width,
            heightPixels: height,
            bytes: new FileInfo(path).Length);

        return ToolCallResult.Structured(
            SnapshotResult.Text(result, _limits),
            data: result);
    }

    /// <summary>
    /// Resolves the requested view, or the active one when none was named.
    /// </summary>
    private static (Document Document, View View) FindView(RevitToolContext revit, SnapshotArguments arguments)
    {
        // With no view named, the active view of the chosen document is used, which makes that
        // call 'visible'-capable.
        if (arguments.View is null)
        {
            (UIDocument ui, Document targetDocument) = ViewNavigation.ResolveActive(revit, arguments.Document);
            return (targetDocument, ui.ActiveView);
        }

        Document document = revit.GetDocument(arguments.Document);
        View[] candidates = ViewNavigation.OpenableViews(document);
        ViewCandidate found = Tools.ViewMatcher.Find(
            candidates.Select(ViewNavigation.Candidate).ToArray(),
            arguments.View!);
        // ViewMatcher matches on the candidate list, so the id it returns is always among the
        // candidates and First finds it.
        return (document, candidates.First(v => RevitIds.ToLong(v.Id) == found.Id));
    }

    /// <summary>
    /// Describes the export: the current view, its visible region, or a named view.
    /// </summary>
    /// <remarks>
    /// HLRandWFViewsFileType and ShadowViewsFileType must both be given: leaving them at their
    /// zero value exports BMP.
    /// </remarks>
    private static ImageExportOptions CreateOptions(
        string basePath,
        int width,
        SnapshotArea area,
        bool isActive,
        View view)
    {
        var options = new ImageExportOptions
        {
            FilePath = basePath,
            HLRandWFViewsFileType = ImageFileType.PNG,
            ShadowViewsFileType = ImageFileType.PNG,
            ImageResolution = ImageResolution.DPI_150,
            ZoomType = ZoomFitType.FitToPage,
            FitDirection = FitDirectionType.Horizontal,
            PixelSize = width,
        };

        // 'Visible' pictures the window as it stands; the caller has already ensured the view is
        // active.
        if (area == SnapshotArea.Visible)
        {
            options.ExportRange = ExportRange.VisibleRegionOfCurrentView;
        }
        else if (isActive)
        {
            // 'Whole' on the active view; the range is read from the current view rather than from
            // a set of ids.
            options.ExportRange = ExportRange.CurrentView;
        }
        else
        {
            // A view that is not active is named by id, so Revit draws it without opening it in
            // the window.
            options.SetViewsAndSheets(new List<ElementId> { view.Id });
            options.ExportRange = ExportRange.SetOfViews;
        }

        return options;
    }

    /// <summary>
    /// Reads the pixel dimensions out of the file Revit wrote.
    /// </summary>
    /// <remarks>
    /// The file – not PixelSize – is the honest source: it is what the agent is about to open.
    /// The PNG signature and the IHDR chunk that carries width and height fill the first 24
    /// bytes, so reading those is enough; the image is never decoded.
    /// </remarks>
    private static (int Width, int Height) ReadSize(string path)
    {
        // Eight bytes of PNG signature, then length, type, width and height of IHDR: 8 + 4 + 4 + 4
        // + 4 = 24.
        var header = new byte[PngHeader.HeaderLength];
        int read;
        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            read = stream.Read(header, 0, header.Length);
        }

        // A short read means the file is shorter than a PNG header, so it is rejected like a wrong
        // signature.
        if (read != header.Length || !PngHeader.TryReadSize(header, out int width, out int height))
        {
            throw new McpErrorException(McpErrorCodes.InternalError,
                "Revit wrote a snapshot file that is not a PNG picture. Try another view.");
        }

        return (width, height);
    }
}
