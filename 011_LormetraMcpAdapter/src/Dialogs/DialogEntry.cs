using Lormetra.Mcp.Adapter.Screenshots;

namespace Lormetra.Mcp.Adapter.Dialogs;

/// <summary>
/// One open dialog: the window AutomationReader already knew about and what could be read of it.
/// The window is always there; a dialog that could not be read keeps a reason instead of controls.
/// </summary>
/// <param name="Window">The dialog window, as AutomationReader found it.</param>
/// <param name="Snapshot">Its controls, or null when they could not be read in time.</param>
/// <param name="ReadError">Why there are no controls; empty when it did work.</param>
/// <param name="Access">Whether its buttons may be pressed, and why not.</param>
internal sealed record DialogEntry(ScreenWindow Window, DialogSnapshot? Snapshot, string ReadError, DialogAccess Access);
