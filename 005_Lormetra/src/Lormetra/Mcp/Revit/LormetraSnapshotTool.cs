/*
 * Exports one Revit view to a PNG file and returns a structured result with the file path, a view
 * description, the area, the pixel size and the file length. Execute parses the area first and
 * resolves the document and view through FindView. It then checks that area 'visible' is used only
 * for the view the active window shows. Next it asks the SnapshotStore to prune old files and
 * reserve a new base path, and builds the export options from them. After ExportImage the store
 * maps that base path to the finished file, and ReadSize takes the real dimensions from the file's
 * header. A Revit export failure comes back as an error result, while a file that is not a PNG
 * raises an internal error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// Pictures a Revit view to a PNG file and returns its path, so the caller can look at the
    /// result with its own image reader.
    /// </summary>
    internal sealed class LormetraSnapshotTool : McpTool<SnapshotArguments>
    {
        public const string Name = "lormetra_snapshot";

        /// <summary>
        /// Prunes old snapshots, hands out a fresh base path for each export and maps it to the
        /// finished file; the constructor throws if it is null.
        /// </summary>
        private readonly SnapshotStore _store;
        /// <summary>
        /// Used only when the reply text is formatted by SnapshotResult.Text.
        /// </summary>
        private readonly SnapshotLimits _limits;

        /// <summary>
        /// The annotations mark the call as neither read-only nor idempotent, since each successful
        /// call writes a new file under a new base path.
        /// </summary>
        public LormetraSnapshotTool(SnapshotStore store, SnapshotLimits limits)
            : base(new ToolDefinition(
                name: Name,
                title: "Snapshot of a view",
                description: "Saves a picture (PNG) of a Revit view to a file and returns its path, "
                    + "so you can look at the result of your actions or at a drawing: open the file "
                    + "with your image reader. By default it pictures what the Revit window shows "
                    + "now (the active view, the visible part). Pass 'view' (name or id) to picture "
                    + "another view without opening it, and area 'whole' to fit the whole view. The "
                    + "picture has only the view: no ribbon, palettes, ViewCube or cursor. It does "
                    + "not change the model or the screen. The file shows drawings of the user's "
                    + "project, so do not copy it elsewhere; old snapshots are deleted automatically "
                    + "(20 snapshots, 24 hours, 200 MB, and when Revit closes). Schedules and some "
                    + "other views may not support image export.",
                inputSchemaJson: "{\"type\":\"object\",\"properties\":{"
                    + "\"view\":{\"type\":\"string\",\"description\":\"Name of the view as shown in the Project Browser, or its element id. Defaults to the active view.\"},"
                    + "\"width\":{\"type\":\"integer\",\"minimum\":256,\"maximum\":8000"
                        + ",\"description\":\"Width of the picture in pixels. Defaults to 1600.\"},"
                    + "\"area\":{\"type\":\"string\",\"enum\":[\"visible\",\"whole\"],\"description\":\"'visible' (default): what the window shows now, only for the active view. 'whole': the whole view fitted into the picture.\"},"
                    + "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}"
                    + "}}",
                annotations: new ToolAnnotations(readOnly: false, destructive: false, idempotent: false)))
        {
            _store = store ?? throw new ArgumentNullException(nameof(store));
            _limits = limits ?? throw new ArgumentNullException(nameof(limits));
        }

        /// <summary>
        /// Execute parses the area again, so any problem in it is raised before any Revit work
        /// starts.
        /// </summary>
        protected override void Validate(SnapshotArguments arguments)
        {
            arguments.Validate();
        }

        protected override ToolCallResult Execute(SnapshotArguments arguments, McpToolContext context)
        {
            // Any other context raises a plain InvalidOperationException, not an MCP parameter
            // error.
            var revit = context as RevitToolContext
                ?? throw new InvalidOperationException("lormetra_snapshot runs only inside Revit.");

            // Validates the area before a view is chosen, so a wrong value is the reported problem.
            SnapshotArea area = arguments.ParseArea();

            // Read before the view is resolved, because it may be null when no document is shown;
            // the check below handles that case.
            UIDocument previouslyActiveUi = revit.UiApplication.ActiveUIDocument;
            (Document document, View view) = FindView(revit, arguments);

            // True only when a UI document is active, belongs to the same document and shows a
            // view with the same id.
            bool alreadyShown = previouslyActiveUi != null
                && previouslyActiveUi.Document.Equals(document)
                && previouslyActiveUi.ActiveView.Id.Equals(view.Id);
            // The visible area is what the window shows, so the view has to be the shown one.
            if (area == SnapshotArea.Visible && !alreadyShown)
            {
                // Raised before the store is touched, so a refused call leaves no file behind.
                throw new McpInvalidParamsException(
                    "Area 'visible' pictures what the window shows, so it needs the active view, and '" + view.Name
                    + "' is not active. Use area 'whole' to picture this view without opening it, or open it first with lormetra_open_view.");
            }

            _store.CleanExpired(1);
            string basePath = _store.NewBasePath();
            // alreadyShown is passed as isActive, so area 'whole' on the shown view exports the
            // current view instead of a view set.
            ImageExportOptions options = CreateOptions(basePath, arguments.EffectiveWidth, area, alreadyShown, view);

            // The view is repainted first, so the visible area does not show a stale frame.
            if (area == SnapshotArea.Visible)
            {
                // previouslyActiveUi cannot be null here, because area 'visible' has already
                // passed the alreadyShown check.
                previouslyActiveUi.RefreshActiveView();
            }

            string png;
            try
            {
                // ExportImage returns only after the file is complete, so no watcher is needed.
                document.ExportImage(options);
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException ex)
            {
                // Returned as an error result rather than thrown, so the client gets Revit's
                // message together with a hint about which view types to try.
                return ToolCallResult.Error(
                    string.Format("Revit could not export the view '{0}' ({1}) as an image: {2} ", view.Name, view.ViewType, ex.Message)
                    + "Schedules and some other views cannot be exported; try a plan, section, elevation, 3D view or sheet.");
            }

            // Revit was given the base path as FilePath; Complete returns the path of the file
            // that was actually written.
            png = _store.Complete(basePath);
            (int width, int height) = ReadSize(png);
            // The width and height come from the file, not from the requested width, and the
            // length is read from disk.
            var result = new SnapshotResult(png, ViewNavigation.Describe(view), area, width, height,
                new FileInfo(png).Length);
            return ToolCallResult.Structured(SnapshotResult.Text(result, _limits), result);
        }

        /// <summary>
        /// The requested document and view. Without arguments the view is the one the window
        /// shows in the active document.
        /// </summary>
        private static (Document document, View view) FindView(RevitToolContext revit, SnapshotArguments arguments)
        {
            // With no view named, the view is the one the resolved UI document shows; otherwise
            // the name or id is matched only among the views ViewNavigation lists as openable.
            if (arguments.View == null)
            {
                (UIDocument ui, Document document) = ViewNavigation.ResolveActive(revit, arguments.Document);
                return (document, ui.ActiveView);
            }
            Document requestedDocument = revit.GetDocument(arguments.Document);
            View[] activatable = ViewNavigation.OpenableViews(requestedDocument);
            var candidates = activatable.Select(ViewNavigation.Candidate).ToArray();
            ViewCandidate found = ViewMatcher.Find(candidates, arguments.View);
            // The matched candidate is mapped back to its View by comparing element ids as long
            // values.
            View view = activatable.First(v => RevitIds.ToLong(v.Id) == found.Id);
            return (requestedDocument, view);
        }

        private static ImageExportOptions CreateOptions(string basePath, int width, SnapshotArea area,
            bool isActive, View view)
        {
            // With a horizontal fit, PixelSize sets the width in pixels and the height follows the
            // view's proportions. Both file-type settings are PNG, so hidden-line, wireframe and
            // shaded views all come out as PNG.
            var options = new ImageExportOptions
            {
                FilePath = basePath,
                FitDirection = FitDirectionType.Horizontal,
                HLRandWFViewsFileType = ImageFileType.PNG,
                ShadowViewsFileType = ImageFileType.PNG,
                ImageResolution = ImageResolution.DPI_150,
                ZoomType = ZoomFitType.FitToPage,
                PixelSize = width,
            };

            // Three ranges are possible: the visible region of the shown view, the whole shown
            // view, or a one-view set for a view that is not shown.
            if (area == SnapshotArea.Visible)
            {
                options.ExportRange = ExportRange.VisibleRegionOfCurrentView;
            }
            else if (isActive)
            {
                options.ExportRange = ExportRange.CurrentView;
            }
            else
            {
                // A set with this single id lets Revit export the view without opening it.
                options.SetViewsAndSheets(new List<ElementId> { view.Id });
                options.ExportRange = ExportRange.SetOfViews;
            }
            return options;
        }

        private static (int width, int height) ReadSize(string path)
        {
            // In the standard PNG layout, the first 24 bytes hold the 8-byte signature and the
            // IHDR chunk's length, type, width and height.
            var header = new byte[24];
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                int read = file.Read(header, 0, header.Length);
                // A single Read may return fewer bytes; a short read is handled the same way as a
                // header that is not a PNG.
                if (read != header.Length || !PngHeader.TryReadSize(header, out int width, out int height))
                {
                    throw new McpErrorException(McpErrorCode.InternalError,
                        "Revit wrote a snapshot file that is not a PNG picture. Try another view.");
                }
                return (width, height);
            }
        }
    }
}
