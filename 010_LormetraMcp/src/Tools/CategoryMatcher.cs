using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// Turns an agent's idea of a category name into the category it meant.
/// </summary>
/// <remarks>
/// This class is deliberately Revit-free: it works on plain candidates, so the resolution order
/// can be tested without a host. Ambiguity is a hard error, because acting on the wrong category
/// would delete the wrong elements.
/// </remarks>
internal readonly record struct CategoryCandidate(long Id, string Name, string BuiltInName);

internal static class CategoryMatcher
{
    /// <summary>How many categories a "list what you said" error spells out before truncating.</summary>
    public const int MaxListed = 30;

    /// <summary>
    /// Resolves a list of names, keeping their order and dropping repeats: a filter naming the
    /// same category twice should scan it once.
    /// </summary>
    public static IReadOnlyList<CategoryCandidate> FindAll(IReadOnlyList<CategoryCandidate> candidates, IEnumerable<string> requested)
    {
        var found = new List<CategoryCandidate>();
        foreach (var name in requested)
        {
            var category = Find(candidates, name);
            // The check is by Id, so "Walls" and "OST_Walls" in one request collapse into a single
            // entry.
            if (found.All(c => c.Id != category.Id))
            {
                found.Add(category);
            }
        }
        return found;
    }

    public static CategoryCandidate Find(IReadOnlyList<CategoryCandidate> candidates, string requested)
    {
        // A null name is treated as empty; it matches nothing and lists every category.
        var wanted = (requested ?? string.Empty).Trim();

        // Exact Revit name first: "Стены" must never lose to a category that happens to match
        // case-insensitively.
        var matches = candidates.Where(c => string.Equals(c.Name, wanted, StringComparison.Ordinal)).ToArray();
        if (matches.Length == 0)
        {
            // An OST_ name is tried only when no display name matches exactly.
            matches = candidates.Where(c => string.Equals(c.BuiltInName, wanted, StringComparison.Ordinal)).ToArray();
        }
        if (matches.Length == 0)
        {
            // Last, either name regardless of case.
            matches = candidates.Where(c =>
                string.Equals(c.Name, wanted, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(c.BuiltInName, wanted, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        if (matches.Length == 1)
        {
            return matches[0];
        }
        // More than one match at the same step is an error, never a guess; the OST_ name usually
        // tells them apart.
        if (matches.Length > 1)
        {
            throw new McpInvalidParamsException(
                $"Several categories are named '{wanted}': {string.Join(", ", matches.Select(Describe))}. Use the OST_ name of the one you need.");
        }

        throw new McpInvalidParamsException(NotFound(candidates, wanted));
    }

    /// <summary>
    /// Suggestions are the categories whose name or OST_ name contains the requested text;
    /// without any, all categories are listed.
    /// </summary>
    private static string NotFound(IReadOnlyList<CategoryCandidate> candidates, string wanted)
    {
        // An empty request gets no substring search, since every name contains the empty string.
        var similar = wanted.Length == 0
            ? Array.Empty<CategoryCandidate>()
            : candidates
                .Where(c => c.Name.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    c.BuiltInName.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToArray();

        var pool = similar.Length > 0 ? similar : candidates.ToArray();
        var header = similar.Length > 0 ? "Similar categories" : "Categories";
        // Example: 45 matches give " (first 30 of 45)", and 30 are listed after sorting by name.
        var truncated = pool.Length > MaxListed
            ? $" (first {MaxListed.ToString(System.Globalization.CultureInfo.InvariantCulture)} of {pool.Length.ToString(System.Globalization.CultureInfo.InvariantCulture)})"
            : string.Empty;

        return
            $"Category '{wanted}' was not found. {header}{truncated}: " +
            $"{string.Join(", ", pool.OrderBy(c => c.Name, StringComparer.Ordinal).Take(MaxListed).Select(Describe))}. " +
            "Names as in Revit or OST_ names both work.";
    }

    private static string Describe(CategoryCandidate category) =>
        category.BuiltInName.Length > 0 ? $"{category.Name} ({category.BuiltInName})" : category.Name;
}
