/*
 * Handles a screenshot tool call from arguments to result. It parses the arguments, lists the
 * running Revit processes, picks one the same way other tools route, and then picks its windows.
 * Next it asks the snapshot store to clean up, captures each chosen window, writes the PNG beside
 * a new store path and collects one item per file. Invalid input, missing processes, selection
 * errors and capture or save failures become error results instead of exceptions; only
 * cancellation is passed on to the caller.
 */
using System.Text.Json;
using Lormetra.Mcp.Adapter.Discovery;
using Lormetra.Mcp.Adapter.Routing;
using Lormetra.Mcp.Logging;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Adapter.Screenshots;

/// <summary>
/// Runs a screenshot: the target Revit is the active one, or the one passed in revitProcessId (the same routing
/// every other tool uses). Each picture is written to the snapshot folder and returned as a file path.
/// </summary>
internal sealed class ScreenshotService
{
    private readonly IRevitProcesses _revits;
    private readonly IWindowOrder _order;
    private readonly IWindowSource _windows;
    private readonly IWindowCapture _capture;
    private readonly SnapshotStore _store;
    private readonly SnapshotLimits _limits;
    private readonly McpLogger _log;

    public ScreenshotService(IRevitProcesses revits, IWindowOrder order, IWindowSource windows,
        IWindowCapture capture, SnapshotStore store, SnapshotLimits limits, McpLogger log)
    {
        _revits = revits;
        _order = order;
        _windows = windows;
        _capture = capture;
        _store = store;
        _limits = limits;
        _log = log;
    }

    public async Task<JsonElement> CallAsync(JsonElement? arguments, CancellationToken cancellationToken)
    {
        ScreenshotRequest request;
        try
        {
            request = ScreenshotArguments.Parse(arguments);
        }
        catch (ScreenshotArgumentException error)
        {
            // A bad argument goes back to the client as an error result with the parser's message,
            // before any Revit lookup is done.
            return ToolRouter.ErrorResult(error.Message);
        }

        var running = _revits.Running();
        if (running.Count == 0) return ToolRouter.ErrorResult("Revit is not running. Ask the user to start Revit.");

        // When no process id comes back, the selector's Error is used and is expected to be set in
        // that case.
        var selection = RevitSelector.Select(running, request.RevitProcessId, _order);
        if (selection.ProcessId is not int processId) return ToolRouter.ErrorResult(selection.Error!);

        var choice = WindowSelector.Select(_windows.WindowsOf(processId), _windows.VirtualScreen, request.Windows);
        if (choice.Error != null) return ToolRouter.ErrorResult(choice.Error);
        // Nothing is a result rather than a failure: the user asked which windows are open and none is a dialog.
        if (choice.Windows.Count == 0) return ScreenshotResult.NoDialogs(processId);

        var items = new List<ScreenshotItem>();
        try
        {
            // The store is given the number of pictures about to be written, before any of them
            // exists.
            _store.CleanExpired(choice.Windows.Count);
            foreach (var selected in choice.Windows)
            {
                // The returned Width and Height come from the capture, which receives MaxWidth, so
                // they can differ from the window's own size.
                var picture = await _capture.CaptureAsync(selected.Window, request.MaxWidth, cancellationToken).ConfigureAwait(false);
                var basePath = _store.NewBasePath();
                var path = basePath + ".png";
                File.WriteAllBytes(path, picture.Png);
                // The byte count is read back from the written file rather than taken from the PNG
                // array.
                items.Add(new ScreenshotItem(selected.Kind, selected.Window.Title, picture.Width, picture.Height,
                    new FileInfo(path).Length, path));
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown here so the catch-all below cannot turn it into an error
            // result; this catch must stay before that one.
            throw;
        }
        catch (ScreenshotException error)
        {
            _log.Warning("ScreenshotFailed", "Screenshot of Revit {Pid} failed: {Error}", processId, error.Message);
            // The exception message is sent to the client as it is.
            return ToolRouter.ErrorResult(error.Message);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // The picture was taken but the file folder cannot be used (disk full, permissions).
            _log.Error("ScreenshotFailed", error, "Screenshot of Revit {Pid} could not be saved: {Error}", processId, error.Message);
            return ToolRouter.ErrorResult("The screenshot could not be saved: " + error.Message);
        }
        catch (Exception error)
        {
            _log.Error("ScreenshotFailed", error, "Screenshot of Revit {Pid} failed: {Error}", processId, error.Message);
            // Any other failure is logged with its exception and reported as a capture failure.
            return ToolRouter.ErrorResult("Could not capture the window: " + error.Message);
        }

        // Items are in the order of choice.Windows, which is the order the text and the structured
        // list show.
        return ScreenshotResult.Build(processId, items, _limits);
    }
}
