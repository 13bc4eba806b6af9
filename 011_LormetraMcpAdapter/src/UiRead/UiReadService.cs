/*
 * Handles one lormetra_ui_read call, from the raw arguments to the reply. It parses the arguments,
 * picks one running Revit, lists that process's windows and tags each with an access kind from
 * UiReadRules; with no window asked for, it returns that list, and otherwise it needs exactly one
 * match by handle or title. It then caps depth and decides on field values for that window's kind,
 * reads the tree under the time limit, refuses a tree the reader reports for another process, and
 * scrubs and recounts it before UiReadResult formats it. Expected failures come back as error
 * results, while OperationCanceledException is not caught.
 */
using System.Globalization;
using System.Text.Json;
using Lormetra.Mcp.Adapter.Discovery;
using Lormetra.Mcp.Adapter.Dialogs;
using Lormetra.Mcp.Adapter.Routing;
using Lormetra.Mcp.Adapter.Screenshots;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Adapter.UiRead;

/// <summary>
/// Runs lormetra_ui_read: selects the Revit and the window, then reads the tree within the
/// time limit. Nothing is shown from a window of another Revit.
/// </summary>
internal sealed class UiReadService
{
    private readonly IRevitProcesses _revits;
    private readonly IWindowOrder _order;
    private readonly IWindowSource _windows;
    private readonly IUiTreeReader _reader;
    /// <summary>
    /// Supplies the node cap and the read timeout used for every read.
    /// </summary>
    private readonly UiReadLimits _limits;
    private readonly McpLogger _log;

    public UiReadService(IRevitProcesses revits, IWindowOrder order, IWindowSource windows,
        IUiTreeReader reader, UiReadLimits limits, McpLogger log)
    {
        _revits = revits;
        _order = order;
        _windows = windows;
        _reader = reader;
        _limits = limits;
        _log = log;
    }

    public async Task<JsonElement> CallAsync(JsonElement? arguments, CancellationToken cancellationToken)
    {
        UiReadRequest request;
        try
        {
            request = UiReadArguments.Parse(arguments);
        }
        catch (UiReadArgumentException ex)
        {
            // A bad argument becomes an error result carrying the message for the client rather
            // than an exception.
            return ToolRouter.ErrorResult(ex.Message);
        }

        var running = _revits.Running();
        if (running.Count == 0)
        {
            return ToolRouter.ErrorResult("Revit is not running. Ask the user to start Revit.");
        }
        // The selection holds either a process id or an error text; the error is asserted set when
        // no id came back.
        var selection = RevitSelector.Select(running, request.RevitProcessId, _order);
        if (selection.ProcessId is not { } processId)
        {
            return ToolRouter.ErrorResult(selection.Error!);
        }

        var found = WindowSelector.Select(_windows.WindowsOf(processId), _windows.VirtualScreen,
            WindowsFilter.All);
        if (found.Error != null)
        {
            return ToolRouter.ErrorResult(found.Error);
        }
        // Kind here is the access kind string (main, modelguard, plugin or dialog), computed once
        // for the list and for the error messages.
        var entries = found.Windows
            .Select(w => new UiWindowEntry(w.Window, UiReadRules.Access(w.Window,
                w.Kind == WindowKind.Main).Kind))
            .ToArray();

        if (request.Title == null && request.Handle == null)
        {
            return UiReadResult.Windows(processId, entries);
        }
        // A handle, when given, decides alone; otherwise the trimmed window title is compared
        // ignoring case.
        var wanted = entries.Where(e =>
            request.Handle is { } handle
                ? e.Window.Handle == handle
                : string.Equals(e.Window.Title.Trim(), request.Title, StringComparison.OrdinalIgnoreCase))
            .ToArray();
        // No match and several matches are both refused; DescribeWrongWindow tells which case it
        // was.
        if (wanted.Length != 1)
        {
            return ToolRouter.ErrorResult(DescribeWrongWindow(request, wanted, entries, processId));
        }

        var window = wanted[0].Window;
        // Access is computed again to get the whole UiWindowAccess, not just its kind.
        var access = UiReadRules.Access(window, wanted[0].Kind == "main");
        var warnings = new List<string>();
        var depth = request.Depth;
        // A main-window read without root is capped at three levels: depth 6 becomes 3 with a
        // warning, while depth 2 stays 2.
        if (access.Kind == "main" && request.Root == null && depth > 3)
        {
            depth = 3;
            warnings.Add("This is the main window: without 'root' only the first 3 levels are read. " +
                         "Pass 'root' (the name or automation id of a pane or element from " +
                         "this list) to read it deeper.");
        }
        if (request.Values && !access.ValuesAllowed)
        {
            warnings.Add("Field values are shown only for windows of Lormetra plugins other than ModelGuard: " +
                         "'include: values' was ignored for this window.");
        }
        if (access.HideFieldNames)
        {
            warnings.Add("This is a ModelGuard window: the names of its fields are not shown.");
        }

        // The values flag passed on already combines the request with the window's rights, so the
        // reader is not asked for values this window may not show.
        var options = new UiReadOptions(request.Root, depth, _limits.MaxNodes,
            request.Values && access.ValuesAllowed);
        UiTree answer;
        try
        {
            answer = await DialogService.RunAsync(() => _reader.Read(window, options),
                _limits.ReadTimeout, cancellationToken).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            // The "0.#" format writes 7.5 seconds as "7.5" and 10 seconds as "10".
            return ToolRouter.ErrorResult($"Windows did not answer within " +
                $"{_limits.ReadTimeout.TotalSeconds.ToString("0.#", CultureInfo.InvariantCulture)} " +
                "seconds (Revit may be busy or hung).");
        }
        catch (DialogUiException ex)
        {
            return ToolRouter.ErrorResult($"The window '{window.Title}' could not be read: {ex.Message}");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Error("UiReadFailed", ex, "Window '{Title}' could not be read: {Error}",
                window.Title, ex.Message);
            return ToolRouter.ErrorResult($"Could not read the window: {ex.Message}");
        }

        // The reader reports the process of the window it actually read; a mismatch returns an
        // error and shows nothing.
        if (answer.ProcessId != processId)
        {
            _log.Warning("UiReadRefused", "Window '{Title}' reported process {Actual}, not Revit {Pid}",
                window.Title, answer.ProcessId, processId);
            return ToolRouter.ErrorResult(
                $"The window '{window.Title}' does not belong to Revit {Number(processId)}, so nothing was read.");
        }
        // Without root, a null root means the window could not be read; with root, Truncated tells
        // a search that stopped early from a whole tree searched without a match.
        if (answer.Root == null)
        {
            return ToolRouter.ErrorResult(request.Root == null
                ? $"The window '{window.Title}' could not be read."
                : answer.Truncated
                    ? $"The element '{request.Root}' was not found within the search limit in the window " +
                      $"'{window.Title}': the search stopped before it reached the end of the tree " +
                      "(a big tree such as the Revit main window, or the element is deeper than the " +
                      "search goes, or Revit does not expose it). It may still exist. Read the window " +
                      "without 'root' to see the names that are exposed."
                    : $"No element named '{request.Root}' was found in the window '{window.Title}'. " +
                      "Use a name or an automation id exactly as an earlier read showed it (case matters).");
        }

        // Apply returns null when the root itself is a password field, leaving nothing to show.
        var scrubbed = UiTreeScrub.Apply(answer.Root, access, request.Values);
        if (scrubbed == null)
        {
            return ToolRouter.ErrorResult($"Nothing in the window '{window.Title}' may be shown.");
        }
        // The count is taken again because scrubbing drops password elements and their subtrees,
        // so the reader's count can be too high.
        var tree = new UiTree(processId, scrubbed, UiTreeScrub.Count(scrubbed),
            answer.Truncated, answer.TruncatedBecause);
        _log.Info("UiRead", "Window '{Title}' of Revit {Pid} read: {Nodes} elements, kind {Kind}, " +
            "truncated={Truncated}", window.Title, processId, tree.NodeCount, access.Kind, tree.Truncated);
        return UiReadResult.Tree(processId, window, access, tree, warnings);
    }

    /// <summary>
    /// Names the handle or the title the same way the match was made; several matches list their
    /// handles, and no match lists every open window with its kind and handle.
    /// </summary>
    private static string DescribeWrongWindow(UiReadRequest request, UiWindowEntry[] found,
        IReadOnlyList<UiWindowEntry> all, int processId)
    {
        var wanted = request.Handle is { } handle
            ? "handle " + handle.ToString(CultureInfo.InvariantCulture)
            : "titled '" + request.Title + "'";
        if (found.Length > 1)
        {
            return $"Several windows of Revit {Number(processId)} are {wanted}: handles " +
                   string.Join(", ", found.Select(w => w.Window.Handle.ToString(CultureInfo.InvariantCulture))) +
                   ". Pass 'window' as the handle number.";
        }
        return $"No open window of Revit {Number(processId)} is {wanted}. Open windows: " +
               string.Join("; ", all.Select(w => $"'{w.Window.Title}' ({w.Kind}, handle " +
                   w.Window.Handle.ToString(CultureInfo.InvariantCulture) + ")")) +
               ". Call lormetra_ui_read without 'window' for the list.";
    }

    private static string Number(int value) => value.ToString(CultureInfo.InvariantCulture);
}
