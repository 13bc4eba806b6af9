using System.Globalization;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// One ribbon tab as the matcher sees it: its id and its trimmed text.
/// </summary>
internal readonly record struct RibbonTabCandidate(string Id, string Title);

/// <summary>
/// Decides which ribbon tab a <c>revit.ui</c> <c>switch-ribbon-tab</c> request means. Kept apart from the Revit calls so it can be tested without
/// Revit: the request is matched against titles first and ids second, and a problem adds the tabs that actually exist to the error message.
/// </summary>
internal static class RibbonTabMatcher
{
    public const int MaxListed = 30;

    public static RibbonTabCandidate Find(IReadOnlyList<RibbonTabCandidate> candidates, string requested)
    {
        // A null request is treated as an empty string. That matches only a tab with an empty
        // title or id.
        string wanted = (requested ?? string.Empty).Trim();
        if (candidates.Count == 0)
        {
            throw new McpInvalidParamsException("Revit has no ribbon tabs to switch to right now.");
        }

        // Matching runs in this order: exact title, exact id, title ignoring case, id ignoring
        // case. An earlier rule that finds anything wins, even with several results, which then
        // raise the ambiguity error.
        RibbonTabCandidate[] matches = candidates.Where(c => string.Equals(c.Title, wanted, StringComparison.Ordinal)).ToArray();
        if (matches.Length == 0)
        {
            matches = candidates.Where(c => string.Equals(c.Id, wanted, StringComparison.Ordinal)).ToArray();
        }

        if (matches.Length == 0)
        {
            matches = candidates.Where(c => string.Equals(c.Title, wanted, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        if (matches.Length == 0)
        {
            matches = candidates.Where(c => string.Equals(c.Id, wanted, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        if (matches.Length == 1)
        {
            return matches[0];
        }

        if (matches.Length > 1)
        {
            throw new McpInvalidParamsException(
                $"Several ribbon tabs are named '{wanted}': {string.Join(", ", matches.Select(Describe))}. Pass the id of the one you need.");
        }

        throw new McpInvalidParamsException(NotFound(candidates, wanted));
    }

    private static string NotFound(IReadOnlyList<RibbonTabCandidate> candidates, string wanted)
    {
        RibbonTabCandidate[] similar = candidates
            .Where(c => c.Title.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0 || (wanted.IndexOf(c.Title, StringComparison.OrdinalIgnoreCase) >= 0 && c.Title.Length > 0))
            .ToArray();
        RibbonTabCandidate[] shown = similar.Length > 0 ? similar : candidates.ToArray();
        string lead = similar.Length > 0 ? "Similar tabs" : "Tabs";
        // Caps the listed tabs at MaxListed and states the total, for example "(first 30 of 45)".
        string more = shown.Length > MaxListed ? $" (first {MaxListed.ToString(CultureInfo.InvariantCulture)} of {shown.Length.ToString(CultureInfo.InvariantCulture)})" : string.Empty;
        return $"Ribbon tab '{wanted}' was not found. {lead}{more}: {string.Join(", ", shown.Take(MaxListed).Select(Describe))}.";
    }

    private static string Describe(RibbonTabCandidate tab) =>
        string.Equals(tab.Id, tab.Title, StringComparison.Ordinal) ? tab.Title : tab.Title + " (id " + tab.Id + ")";
}
