using System.Globalization;
using System.Text.Json;
using Lormetra.Mcp.Adapter.Discovery;
using Lormetra.Mcp.Adapter.Routing;
using Lormetra.Mcp.Adapter.Screenshots;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Adapter.Dialogs;

/// <summary>
/// Lists and presses the modal dialogs of the selected Revit process. It
/// only observes and formats: which window belongs to which process comes
/// from <see cref="IWindowSource.WindowsOf"/>, the chosen window from
/// <see cref="WindowSelector.Select"/>, and the press is delegated to the
/// desktop thread.
///
/// The two-step dry run is the safety mechanism: a press without
/// <c>confirm=true</c> returns a preview and changes nothing, and the tool
/// metadata instructs the model to ask the user after it.
/// </summary>
internal sealed class DialogService
{
    private readonly IRevitProcesses _revits;
    private readonly IWindowOrder _order;
    private readonly IWindowSource _windows;
    private readonly IDialogUi _ui;
    private readonly DialogLimits _limits;
    private readonly McpLogger _log;

    public DialogService(IRevitProcesses revits, IWindowOrder order, IWindowSource windows,
        IDialogUi ui, DialogLimits limits, McpLogger log)
    {
        _revits = revits;
        _order = order;
        _windows = windows;
        _ui = ui;
        _limits = limits;
        _log = log;
    }

    /// <summary>
    /// Lists the open dialogs: title, where they sit and a bounded map of
    /// their text and buttons. A tool result either way; nothing is pressed.
    /// </summary>
    public async Task<JsonElement> ListAsync(JsonElement? arguments, CancellationToken cancellationToken)
    {
        DialogsRequest request;
        try
        {
            request = DialogArguments.ParseList(arguments);
        }
        catch (DialogArgumentException invalid)
        {
            return ToolRouter.ErrorResult(invalid.Message);
        }

        var (processId, dialogs, failure) = Resolve(request.RevitProcessId);
        if (failure is not null) return failure.Value;
        if (dialogs.Count == 0) return DialogResult.NoDialogs(processId);

        var entries = new List<DialogEntry>();
        foreach (var dialog in dialogs)
        {
            entries.Add(await ReadEntryAsync(dialog, cancellationToken).ConfigureAwait(false));
        }
        return DialogResult.List(processId, entries);
    }

    /// <summary>
    /// Presses one button of one dialog. <c>DialogsClick</c> uses UI
    /// Automation's Invoke: it does the same as clicking the button, sends no
    /// mouse or keyboard input, and needs no Revit settings. A press without
    /// <c>confirm=true</c> returns a preview and changes nothing. After the
    /// press the answer is read from the screen rather than trusted from the
    /// press itself, and the reading says whether the window is still open
    /// and which dialogs are open now.
    /// </summary>
    public async Task<JsonElement> ClickAsync(JsonElement? arguments, CancellationToken cancellationToken)
    {
        DialogClickRequest request;
        try
        {
            request = DialogArguments.ParseClick(arguments);
        }
        catch (DialogArgumentException invalid)
        {
            return ToolRouter.ErrorResult(invalid.Message);
        }

        var (processId, dialogs, failure) = Resolve(request.RevitProcessId);
        if (failure is not null) return failure.Value;

        // A numeric handle, when given, wins over the title; titles are compared trimmed and
        // case-sensitive, so two dialogs with the same title make the match ambiguous.
        var matches = dialogs.Where(d => request.Handle is { } handle
            ? d.Window.Handle == handle
            : string.Equals(d.Window.Title.Trim(), request.Title, StringComparison.Ordinal)).ToArray();
        // Zero or several matches both refuse: pressing in the wrong one of two same-titled
        // dialogs is worse than asking again.
        if (matches.Length != 1)
        {
            return ToolRouter.ErrorResult(DescribeWrongDialog(request, matches, dialogs, processId));
        }

        var dialog = matches[0].Window;
        // The guard is checked before the dialog is read, so a protected window is refused without
        // touching its controls.
        var access = DialogGuard.Evaluate(dialog);
        if (!access.Clickable)
        {
            _log.Info("DialogRefused", "Press refused in dialog '{Title}' of Revit {Pid}: protected window",
                dialog.Title, processId);
            return ToolRouter.ErrorResult(
                $"Nothing was pressed in '{dialog.Title}'. {access.Reason}");
        }

        // Read the dialog again on the desktop thread: it is what the press
        // acts on, and the window may have changed since ListAsync.
        var entry = await ReadEntryAsync(matches[0], cancellationToken).ConfigureAwait(false);
        var snapshot = entry.Snapshot;
        if (snapshot is null)
        {
            return ToolRouter.ErrorResult(
                $"The dialog '{dialog.Title}' could not be read, so nothing was pressed: {entry.ReadError}");
        }
        // The window list and the UI Automation element are separate readings; a handle reused by
        // another process between them would otherwise be pressed.
        if (snapshot.ProcessId != processId)
        {
            _log.Warning("DialogRefused", "Dialog '{Title}' reported process {Actual}, not Revit {Pid}",
                dialog.Title, snapshot.ProcessId, processId);
            return ToolRouter.ErrorResult(
                $"The dialog '{dialog.Title}' does not belong to Revit {Format(processId)}, so nothing was pressed.");
        }

        var match = ButtonMatcher.Find(snapshot.Controls, request.Button, request.AutomationId);
        if (match.Kind != MatchKind.Found)
        {
            return ToolRouter.ErrorResult(DescribeWrongButton(request, match, dialog, snapshot));
        }
        // Found guarantees a button, so the null-forgiving access holds only after the Kind check
        // above.
        var button = match.Button!;

        var caution = DialogGuard.IsCaution(button.Name, access.IsPluginWindow);
        var text = DialogText.Build(snapshot.Controls);
        // The preview is built from the same fresh reading the press would use, so what the user
        // confirms is what would be pressed.
        if (request.DryRun)
        {
            return DialogResult.Preview(processId, dialog, button, caution, text);
        }

        _log.Info("DialogClick", "Pressing button '{Button}' in dialog '{Title}' of Revit {Pid}, caution={Caution}",
            button.Name.Trim(), dialog.Title, processId, caution);

        // Stays true unless the press times out; a timed-out press may still have happened, so the
        // screen is read either way below.
        var returned = true;
        try
        {
            await RunAsync(() =>
            {
                _ui.Invoke(snapshot, button);
                return true;
            }, _limits.InvokeTimeout, cancellationToken).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            // Not an error: the Invoke may have run and opened a nested modal that blocks its
            // return, which the closed and remaining readings reveal.
            returned = false;
        }
        catch (DialogUiException failed)
        {
            _log.Warning("DialogClickFailed", "Button '{Button}' of dialog '{Title}' could not be pressed: {Error}",
                button.Name.Trim(), dialog.Title, failed.Message);
            return ToolRouter.ErrorResult($"The button '{button.Name.Trim()}' could not be pressed: {failed.Message}");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Error("DialogClickFailed", ex, "Button '{Button}' of dialog '{Title}' could not be pressed: {Error}",
                button.Name.Trim(), dialog.Title, ex.Message);
            return ToolRouter.ErrorResult($"The button '{button.Name.Trim()}' could not be pressed: {ex.Message}");
        }

        // Closing is judged by the handle disappearing or being cloaked, not by the Invoke result.
        var closed = await WaitUntilGoneAsync(processId, dialog.Handle, cancellationToken).ConfigureAwait(false);
        var remaining = await RemainingAsync(processId, cancellationToken).ConfigureAwait(false);
        return DialogResult.Pressed(processId, dialog, button, caution, returned, closed, remaining);
    }

    private (int ProcessId, IReadOnlyList<SelectedWindow> Dialogs, JsonElement? Failure) Resolve(long? requestedProcess)
    {
        var running = _revits.Running();
        if (running.Count == 0)
        {
            return (0, Array.Empty<SelectedWindow>(), ToolRouter.ErrorResult("Revit is not running. Ask the user to start Revit."));
        }

        // The requested process id is long while processes here are int; the selector decides
        // which running Revit applies or why none does.
        var processSelection = RevitSelector.Select(running, requestedProcess, _order);
        if (processSelection.ProcessId is not { } processId)
        {
            return (0, Array.Empty<SelectedWindow>(), ToolRouter.ErrorResult(processSelection.Error!));
        }

        var selection = WindowSelector.Select(_windows.WindowsOf(processId), _windows.VirtualScreen, WindowsFilter.Dialogs);
        // On a selection error the process id is still returned so messages can name it, but the
        // dialog list is empty.
        return selection.Error is null
            ? (processId, selection.Windows, null)
            : (processId, Array.Empty<SelectedWindow>(), ToolRouter.ErrorResult(selection.Error));
    }

    /// <summary>
    /// Reads one dialog on its desktop thread. A dialog that times out or
    /// breaks down is reported where it is rather than hiding the others:
    /// knowing a dialog is there matters even when it cannot be read.
    /// </summary>
    private async Task<DialogEntry> ReadEntryAsync(SelectedWindow dialog, CancellationToken cancellationToken)
    {
        // Evaluated before reading so the entry carries the access verdict even when the read
        // fails.
        var access = DialogGuard.Evaluate(dialog.Window);
        try
        {
            var snapshot = await RunAsync(() => _ui.Read(dialog.Window),
                _limits.ReadTimeout, cancellationToken).ConfigureAwait(false);
            return new DialogEntry(dialog.Window, snapshot, null, access);
        }
        catch (TimeoutException)
        {
            return new DialogEntry(dialog.Window, null,
                $"Windows did not answer within {_limits.ReadTimeout.TotalSeconds.ToString("0.#", CultureInfo.InvariantCulture)} seconds (Revit may be busy or hung).", access);
        }
        catch (DialogUiException failed)
        {
            return new DialogEntry(dialog.Window, null, failed.Message, access);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Error("DialogReadFailed", ex, "Dialog '{Title}' could not be read: {Error}", dialog.Window.Title, ex.Message);
            return new DialogEntry(dialog.Window, null, $"Could not read the dialog: {ex.Message}", access);
        }
    }

    /// <summary>Polls until the dialog's window is no longer visible, up to the settle timeout.</summary>
    private async Task<bool> WaitUntilGoneAsync(int processId, long handle, CancellationToken cancellationToken)
    {
        // The window list is checked at least once even with a zero settle timeout.
        var deadline = DateTime.UtcNow + _limits.SettleTimeout;
        while (true)
        {
            // A cloaked window still exists but is not shown, so it counts as gone.
            var remains = _windows.WindowsOf(processId).Any(w => w.Handle == handle && !w.IsCloaked);
            if (!remains) return true;
            if (DateTime.UtcNow >= deadline) return false;
            await Task.Delay(_limits.PollInterval, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task<IReadOnlyList<RemainingDialog>> RemainingAsync(int processId, CancellationToken cancellationToken)
    {
        var selection = WindowSelector.Select(_windows.WindowsOf(processId), _windows.VirtualScreen, WindowsFilter.Dialogs);
        var remaining = new List<RemainingDialog>();
        foreach (var dialog in selection.Windows)
        {
            var entry = await ReadEntryAsync(dialog, cancellationToken).ConfigureAwait(false);
            // An unreadable dialog still appears in the list, with no buttons, so its presence is
            // not hidden.
            var buttons = entry.Snapshot is null
                ? Array.Empty<string>()
                : entry.Snapshot.Controls.Where(DialogGuard.CanPress).Select(c => c.Name.Trim()).ToArray();
            remaining.Add(new RemainingDialog(dialog.Window.Handle, dialog.Window.Title, buttons));
        }
        return remaining;
    }

    /// <summary>
    /// An exact redo: a wrong handle or title usually means the dialog moved
    /// or closed since the last listing, and the message says so and shows
    /// what is open now. Nothing was pressed.
    /// </summary>
    private static string DescribeWrongDialog(DialogClickRequest request, SelectedWindow[] found,
        IReadOnlyList<SelectedWindow> all, int processId)
    {
        var wanted = request.Handle is { } handle
            ? $"handle {handle.ToString(CultureInfo.InvariantCulture)}"
            : $"titled '{request.Title}'";

        if (found.Length > 1)
        {
            return $"Several dialogs of Revit {Format(processId)} are {wanted}: handles {string.Join(", ", found.Select(d => d.Window.Handle.ToString(CultureInfo.InvariantCulture)))}. Pass the 'dialog' as the handle number. Nothing was pressed.";
        }
        if (all.Count == 0)
        {
            return $"No dialog is open in Revit {Format(processId)}, so nothing was pressed.";
        }
        return $"No open dialog of Revit {Format(processId)} is {wanted}. Open dialogs: {string.Join("; ", all.Select(d => $"'{d.Window.Title}' (handle {d.Window.Handle.ToString(CultureInfo.InvariantCulture)})"))}. Call lormetra_dialogs for the list. Nothing was pressed.";
    }

    /// <summary>
    /// A press that could not be made: a name that is not among the buttons
    /// (which now are named), several buttons under that name that cannot be
    /// told apart, or a button that exists but cannot be pressed.
    /// </summary>
    private static string DescribeWrongButton(DialogClickRequest request, ButtonMatch match, ScreenWindow window, DialogSnapshot snapshot)
    {
        if (match.Kind == MatchKind.Ambiguous)
        {
            var automationIds = match.Candidates.Select(c => c.AutomationId).Where(id => id.Length > 0).Distinct().ToArray();
            // Ids help only when every candidate has a distinct, non-empty one; for three buttons
            // with ids "a", "a", "b" only two distinct ids remain, so they cannot be told apart.
            var tellApart = automationIds.Length == match.Candidates.Count
                ? $"Pass 'automationId' to tell them apart (found: {string.Join(", ", automationIds.Select(id => $"'{id}'"))})."
                : "They cannot be told apart. Ask the user to press the button.";
            return $"The dialog '{window.Title}' has {Format(match.Candidates.Count)} buttons named '{request.Button.Trim()}'. {tellApart} Nothing was pressed.";
        }

        var buttons = snapshot.Controls.Where(DialogGuard.CanPress).Select(c => $"'{c.Name.Trim()}'").ToArray();
        var disabled = match.DisabledMatch ? " A button with this name exists but is not enabled." : string.Empty;
        return $"The dialog '{window.Title}' has no pressable button named '{request.Button.Trim()}'.{disabled} {(buttons.Length == 0 ? "It has no pressable buttons." : "Its buttons now: " + string.Join(", ", buttons) + ".")} The dialog may have changed: call lormetra_dialogs again. Nothing was pressed.";
    }

    /// <summary>
    /// Runs desktop work with a hard timeout. Work that times out is
    /// abandoned and a late exception from it is observed and dropped.
    /// </summary>
    internal static async Task<T> RunAsync<T>(Func<T> work, TimeSpan timeout, CancellationToken cancellationToken)
    {
        // CancellationToken.None: desktop work cannot be stopped midway, so the token only ends
        // the wait.
        var task = Task.Run(work, CancellationToken.None);
        // A cancelled delay completes too, so reaching here can mean cancellation as well as
        // timeout; the next line tells them apart.
        if (await Task.WhenAny(task, Task.Delay(timeout, cancellationToken)).ConfigureAwait(false) != task)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Reading the exception marks it observed, so the abandoned task does not raise an
            // unobserved-exception event later.
            task.ContinueWith(static t => _ = t.Exception, TaskContinuationOptions.OnlyOnFaulted);
            throw new TimeoutException();
        }
        // Awaiting the finished task rethrows its own exception rather than an AggregateException.
        return await task.ConfigureAwait(false);
    }

    private static string Format(int value) => value.ToString(CultureInfo.InvariantCulture);
}
