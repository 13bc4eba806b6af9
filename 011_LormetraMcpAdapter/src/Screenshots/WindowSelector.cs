namespace Lormetra.Mcp.Adapter.Screenshots;

/// <summary>The virtual desktop: every monitor together, in desktop pixels.</summary>
internal readonly record struct ScreenArea(int X, int Y, int Width, int Height);

/// <summary>A window chosen for a request, with its role.</summary>
internal sealed record SelectedWindow(ScreenWindow Window, WindowKind Kind);

/// <summary>The windows a request gets, dialogs first, or why it gets none.</summary>
internal sealed record WindowChoice(IReadOnlyList<SelectedWindow> Windows, string? Error);

/// <summary>
/// Sorts the windows of one Revit into its main window and its dialogs. The main window is the
/// largest window without an owner; every other window is a dialog.
/// </summary>
internal static class WindowSelector
{
    public static ScreenWindow? MainOf(IReadOnlyList<ScreenWindow> windows) =>
        windows.Where(w => w.OwnerHandle == 0).OrderByDescending(w => (long)w.Width * w.Height).Cast<ScreenWindow?>().FirstOrDefault();

    public static WindowChoice Select(IReadOnlyList<ScreenWindow> windows, ScreenArea screen, WindowsFilter filter)
    {
        var main = MainOf(windows);
        // Cloaked windows (on another virtual desktop) and windows wholly off the screen cannot be
        // seen by the user and are left out.
        var dialogs = windows
            .Where(w => w.Handle != main?.Handle && !w.IsCloaked && !w.IsMinimized && OnScreen(w, screen))
            .Select(w => new SelectedWindow(w, WindowKind.Dialog)).ToList();
        if (filter == WindowsFilter.Dialogs) return new WindowChoice(dialogs, null);

        if (main is not { } mainWindow)
            return new WindowChoice([], "Revit has no main window open (it may still be starting).");
        if (mainWindow.IsMinimized)
            return new WindowChoice([], "The Revit window is minimized. Ask the user to restore it, then try again.");
        var selected = new SelectedWindow(mainWindow, WindowKind.Main);
        return new WindowChoice(filter == WindowsFilter.Main ? [selected] : [.. dialogs, selected], null);
    }

    private static bool OnScreen(ScreenWindow window, ScreenArea screen) =>
        window.X < screen.X + screen.Width && window.X + window.Width > screen.X
        && window.Y < screen.Y + screen.Height && window.Y + window.Height > screen.Y;
}
