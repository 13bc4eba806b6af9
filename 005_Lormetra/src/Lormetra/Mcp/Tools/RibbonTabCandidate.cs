namespace Lormetra.Mcp.Tools
{
    /// <summary>A ribbon tab by its id and title, compared by value.</summary>
    internal readonly record struct RibbonTabCandidate(string Id, string Title);
}
