namespace Lormetra.Mcp.Adapter.Routing;

/// <summary>
/// Orders processes by Z stacking: which window comes before the other.
/// </summary>
internal interface IWindowOrder
{
    /// <summary>
    /// The processes, those owning a window first (top-most window uppermost).
    /// Processes without a window of their own at the end, original order
    /// kept. This answer is a snapshot; by the time a caller uses it, another
    /// window may already be on top.
    /// </summary>
    IReadOnlyList<int> TopFirst(IReadOnlyCollection<int> processIds);
}
