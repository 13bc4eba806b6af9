using Lormetra.Mcp.Adapter.Screenshots;

namespace Lormetra.Mcp.Adapter.UiRead;

/// <summary>One window of the Revit and what it is, as lormetra_ui_read lists and reports them.</summary>
internal sealed record UiWindowEntry(ScreenWindow Window, string Kind);
