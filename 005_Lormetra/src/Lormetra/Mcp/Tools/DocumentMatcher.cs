/*
 * Resolves a requested document name to an index into the list of open titles. An exact title
 * ignoring case wins first. Failing that, both sides are compared with a known Revit extension
 * removed. Ambiguous or missing names throw McpInvalidParamsException listing the candidates.
 */
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// Resolves a requested document name against what Revit reports as open — by title only, with or
/// without the file extension, case-insensitive.
/// </summary>
internal static class DocumentMatcher
{
    /// <returns>The index into <paramref name="titles"/> of the matched document.</returns>
    public static int Find(IReadOnlyList<string> titles, string requested)
    {
        if (titles.Count == 0) throw new McpInvalidParamsException("No documents are open in Revit.");

        var wanted = requested.Trim();

        var exact = IndexesWhere(titles, t => string.Equals(t, wanted, StringComparison.OrdinalIgnoreCase));
        if (exact.Count == 1) return exact[0];

        // When several titles match exactly ignoring case, those are the ambiguity reported and
        // the loose pass is skipped. Otherwise "Tower" finds "Tower.rvt" because the extension is
        // stripped from both sides.
        var loose = exact.Count > 1 ? exact : IndexesWhere(titles, t =>
            string.Equals(WithoutExtension(t), WithoutExtension(wanted), StringComparison.OrdinalIgnoreCase));
        if (loose.Count == 1) return loose[0];

        if (loose.Count > 1)
            throw new McpInvalidParamsException(
                $"Several open documents match '{requested}': {string.Join(", ", loose.Select(i => titles[i]))}. Use the exact title from lormetra_get_context.");

        throw new McpInvalidParamsException(
            $"Document '{requested}' is not open. Open documents: {string.Join(", ", titles)}.");
    }

    private static List<int> IndexesWhere(IReadOnlyList<string> titles, Func<string, bool> match)
    {
        var hits = new List<int>();
        for (var i = 0; i < titles.Count; i++)
            if (match(titles[i])) hits.Add(i);
        return hits;
    }

    private static string WithoutExtension(string title)
    {
        // Only these four extensions are removed, and only the first one found at the end;
        // "Site.dwg" stays as it is.
        foreach (var extension in new[] { ".rvt", ".rfa", ".rte", ".rft" })
            if (title.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                return title.Substring(0, title.Length - extension.Length);
        return title;
    }
}
