namespace Lormetra.Mcp.Adapter.UiRead;

/// <summary>What the runner is told to read.</summary>
/// <param name="Root">The element the subtree is read from, or null for the window itself.</param>
internal sealed record UiReadOptions(string? Root, int Depth, int MaxNodes, bool ReadValues);
