namespace Lormetra.Mcp.Adapter.Diagnostics;

/// <summary>
/// The operating-system view of a Revit process: is the process there,
/// are its windows answering, and which dialogs sit on top of it. Production
/// implementation calls the Win32 API; tests substitute a fixed answer like
/// every other operating-system facade behind an interface.
/// </summary>
internal interface IRevitProbe
{
    /// <summary>Process aspect: exists, responds, busy indicator. No window list.</summary>
    RevitProcessInfo Inspect(int processId);

    /// <summary>
    /// All top-level windows of the process that could be dialogs: top-most,
    /// empty owner, and &gt; 100 x 100 pixels. Roles (Dialog/Main) in
    /// <see cref="Screenshots.IWindowSource"/>, which reads the same window tree.
    /// </summary>
    IReadOnlyList<Screenshots.ScreenWindow> Windows(int processId);

    /// <summary>Does the operating system consider the window hung (five seconds without reply)?</summary>
    bool IsHung(long windowHandle);
}

/// <summary>
/// Result of checking the main thread, kept apart from the process state; NotChecked means no check
/// was made, which is not the same as a free thread.
/// </summary>
internal enum MainThreadCheck
{
    /// <summary>
    /// Default member, so an uninitialised value reads as not checked rather than as free.
    /// </summary>
    NotChecked,
    Free,
    Busy,
    NoAnswer,
}

/// <summary>
/// Overall verdict on one process; Gone means the process id no longer resolves, so no window is
/// read for it.
/// </summary>
internal enum RevitState
{
    Running,
    Busy,
    ModalDialog,
    NotResponding,
    Gone,
}
