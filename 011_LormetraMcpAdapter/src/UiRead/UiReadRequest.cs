namespace Lormetra.Mcp.Adapter.UiRead;

/// <summary>What lormetra_ui_read was asked for: a window by title or handle (none: list the windows),
/// where to start, how deep, and whether field values are wanted.</summary>
internal sealed record UiReadRequest(string? Title, long? Handle, string? Root, int Depth, bool Values, long? RevitProcessId);

/// <summary>Why the arguments of lormetra_ui_read were refused, as words for the AI client.</summary>
internal sealed class UiReadArgumentException(string message) : Exception(message);
