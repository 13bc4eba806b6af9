namespace Lormetra.Mcp.Adapter.UiRead;

/// <summary>One element of the Revit desktop.</summary>
/// <param name="Kind">The control type stripped of its Control suffix, button or edit or
/// menuitem.</param>
/// <param name="Name">The accessible name the control offers; empty when it has none.</param>
/// <param name="AutomationId">A name stable across runs, where the interface gives one.</param>
/// <param name="ClassName">The win32 class the control has.</param>
/// <param name="Value">The current text or value; present only when the read asked for
/// values.</param>
/// <param name="IsPassword">True where the interface marks the control a password box.</param>
internal sealed record UiNode(
    string Kind,
    string Name,
    string AutomationId,
    string ClassName,
    bool Enabled,
    bool Offscreen,
    bool? Checked,
    string? Value,
    bool IsPassword,
    IReadOnlyList<UiNode> Children);

/// <summary>The element tree the runner returned, and whether it is all of it.</summary>
/// <param name="TruncatedBecause">Null when the read is complete; otherwise why it stopped
/// short, so nobody mistakes a capped tree for no more controls.</param>
internal sealed record UiTree(
    int ProcessId,
    UiNode? Root,
    int NodeCount,
    bool Truncated,
    string? TruncatedBecause);

/// <summary>The budget the elements runner reads within.</summary>
/// <param name="ReadTimeout">How long the read may take.</param>
/// <param name="MaxNodes">How many elements one call may return at the most.</param>
internal sealed record UiReadLimits(TimeSpan ReadTimeout, int MaxNodes)
{
    /// <summary>
    /// Not read anywhere in the code shown; a read from the main window that should stop shallower
    /// than DefaultDepth would use this depth.
    /// </summary>
    public const int MainWindowDepth = 3;

    /// <summary>
    /// Five seconds and 400 elements bound a single call, so a large window cannot stall the tool
    /// or flood the reply.
    /// </summary>
    public static UiReadLimits Default { get; } = new(TimeSpan.FromSeconds(5), MaxNodes: 400);
}

/// <summary>The access a window's owning process has, which decides what the runner may read.</summary>
/// <param name="Kind">The kind of desk the window is on, or null when it could not be read.</param>
/// <param name="ValuesAllowed">Whether current texts and values may be read.</param>
/// <param name="HideFieldNames">Whether field names are hidden.</param>
internal sealed record UiWindowAccess(string? Kind, bool ValuesAllowed, bool HideFieldNames);
