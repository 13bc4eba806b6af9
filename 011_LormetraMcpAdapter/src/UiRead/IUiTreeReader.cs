using Lormetra.Mcp.Adapter.Screenshots;

namespace Lormetra.Mcp.Adapter.UiRead;

/// <summary>
/// Reads the control tree of a window. Platform code (UI Automation) behind
/// the facade, like <see cref="Dialogs.IDialogUi"/>; tests substitute a fixed tree.
/// </summary>
internal interface IUiTreeReader
{
    /// <summary>
    /// Options bound how much of the tree is read; the window must belong to a live process.
    /// </summary>
    UiTree Read(ScreenWindow window, UiReadOptions options);
}
