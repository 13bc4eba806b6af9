using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools;

/// <summary>One category a document can host, named the two ways users hear it.</summary>
/// <param name="Id">The category's element id value.</param>
/// <param name="Name">The visible name, as shown in Revit's UI.</param>
/// <param name="BuiltInName">The code-level name, e.g. <c>OST_Rooms</c>; empty when the category has none.</param>
internal readonly record struct CategoryCandidate(long Id, string Name, string BuiltInName);

/// <summary>
/// Resolves a category the way a person names it — either as the visible <c>Name</c> ("Rooms", "Wall Tags")
/// or as the <c>BuiltInCategory</c> code Revit uses in <c>OST_Rooms</c>. Accepting only one of them makes the tool
/// feel arbitrary.
/// </summary>
internal static class CategoryMatcher
{
    /// <summary>Lists the most candidates that are spelled back.</summary>
    public const int MaxListed = 30;

    /// <summary>
    /// Resolves a list of requested categories. A category already resolved is not named twice even when
    /// two spellings of the same request point to it.
    /// </summary>
    public static IReadOnlyList<CategoryCandidate> FindAll(IReadOnlyList<CategoryCandidate> candidates, IEnumerable<string> requested)
    {
        // Order of first request is kept; a List with All is linear per request, which is fine for
        // the small lists a user names.
        var resolved = new List<CategoryCandidate>();
        foreach (var name in requested)
        {
            // Any unresolved or ambiguous name throws here, so one bad name fails the whole list
            // rather than being skipped.
            var category = Find(candidates, name);
            if (resolved.All(c => c.Id != category.Id)) resolved.Add(category);
        }

        return resolved;
    }

    /// <summary>
    /// Matches <paramref name="requested"/> against the visible name first, then the BuiltInCategory code,
    /// then either of them ignoring case. The match must be unique; substrings are only offered as suggestions.
    /// </summary>
    public static CategoryCandidate Find(IReadOnlyList<CategoryCandidate> candidates, string requested)
    {
        // A null request becomes empty and, matching no exact name, falls through to the full list
        // in the error text.
        var wanted = (requested ?? string.Empty).Trim();

        // An exact visible name wins over a code even if another category's BuiltInName spells the
        // same text.
        var matches = candidates.Where(c => string.Equals(c.Name, wanted, StringComparison.Ordinal)).ToArray();
        if (matches.Length == 0)
            matches = candidates.Where(c => string.Equals(c.BuiltInName, wanted, StringComparison.Ordinal)).ToArray();
        // Only the case-insensitive pass can match both fields at once, so it is where one request
        // most easily hits several categories.
        if (matches.Length == 0)
            matches = candidates.Where(c => string.Equals(c.Name, wanted, StringComparison.OrdinalIgnoreCase)
                || string.Equals(c.BuiltInName, wanted, StringComparison.OrdinalIgnoreCase)).ToArray();

        // Zero matches lists suggestions; more than one names every match so the user can pick by
        // its OST_ name.
        return matches.Length switch
        {
            1 => matches[0],
            > 1 => throw new McpInvalidParamsException(
                $"Several categories are named '{wanted}': {string.Join(", ", matches.Select(Describe))}. Use the OST_ name of the one you need."),
            _ => throw new McpInvalidParamsException(NotFound(candidates, wanted)),
        };
    }

    private static string NotFound(IReadOnlyList<CategoryCandidate> candidates, string wanted)
    {
        // An empty request would be a substring of every name, so it is excluded and the full list
        // is offered instead.
        var similar = candidates
            .Where(c => wanted.Length > 0
                && (c.Name.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0
                    || c.BuiltInName.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0))
            .ToArray();

        var offered = similar.Length > 0 ? similar : candidates.ToArray();
        var heading = similar.Length > 0 ? "Similar categories" : "Categories";
        // The count says how many were left out, e.g. "(first 30 of 212)" when 212 candidates are
        // offered.
        var more = offered.Length > MaxListed
            ? $" (first {MaxListed.ToString(System.Globalization.CultureInfo.InvariantCulture)} of {offered.Length.ToString(System.Globalization.CultureInfo.InvariantCulture)})"
            : string.Empty;

        // Sorting by visible name before the cap keeps the listed subset stable between calls.
        return $"Category '{wanted}' was not found. {heading}{more}: "
               + string.Join(", ", offered.OrderBy(c => c.Name, StringComparer.Ordinal).Take(MaxListed).Select(Describe))
               + ". Names as in Revit or OST_ names both work.";
    }

    private static string Describe(CategoryCandidate category)
        => category.BuiltInName.Length > 0 ? $"{category.Name} ({category.BuiltInName})" : category.Name;
}
