namespace Lormetra.Mcp.Adapter.Screenshots;

/// <summary>Enumerates the top-level windows of a process (abstraction for tests).</summary>
internal interface IWindowSource
{
    /// <summary>The virtual desktop extent, for naming the position on screen.</summary>
    ScreenArea VirtualScreen { get; }

    /// <summary>
    /// All top-level, visible, unowned windows of the process that could be a
    /// Revit dialog or the main window (larger than 100 x 100 pixels).
    /// </summary>
    IReadOnlyList<ScreenWindow> WindowsOf(int processId);
}

/// <summary>
/// Which windows of a process a request returns; Main and Dialogs match the WindowKind values.
/// </summary>
public enum WindowsFilter
{
    All,
    Main,
    Dialogs,
}

/// <summary>
/// Role of one window; the same window tree is read by the probe, which reports no role.
/// </summary>
public enum WindowKind { Main, Dialog }
