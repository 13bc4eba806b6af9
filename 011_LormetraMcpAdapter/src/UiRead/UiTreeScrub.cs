namespace Lormetra.Mcp.Adapter.UiRead;

/// <summary>
/// Removes what the caller's rights deny: ModelGuard windows lose their field names and
/// values, password fields are left out.  Kept apart from the reader so the rules stand alone.
/// </summary>
internal static class UiTreeScrub
{
    /// <summary>
    /// Returns null for a password element, which drops it with its whole subtree; the parent keeps
    /// its other children.
    /// </summary>
    public static UiNode? Apply(UiNode node, UiWindowAccess access, bool valuesRequested)
    {
        if (node.IsPassword)
        {
            return null;
        }
        var children = node.Children
            .Select(c => Apply(c, access, valuesRequested))
            .Where(c => c != null)
            .Select(c => c!)
            .ToArray();
        // Values survive only when the window allows them and the caller asked; otherwise every
        // value in the tree is cleared.
        return node with
        {
            Name = access.HideFieldNames && UiReadRules.IsField(node.Kind) ? string.Empty : node.Name,
            Value = access.ValuesAllowed && valuesRequested ? node.Value : null,
            Children = children,
        };
    }

    /// <summary>
    /// Counts the node and all its descendants, so one leaf counts 1 and a root with two leaves
    /// counts 3.
    /// </summary>
    public static int Count(UiNode node) =>
        1 + node.Children.Sum(Count);
}
