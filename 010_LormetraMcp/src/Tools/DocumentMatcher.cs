using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// Resolves the <c>document</c> argument of <c>lormetra_get_context</c> against titles of open
/// documents.
/// </summary>
/// <remarks>
/// A title is compared without its extension only when no title matches exactly, and a request
/// that fits several documents is refused.
/// </remarks>
internal static class DocumentMatcher
{
    /// <returns>The index into <paramref name="titles"/>.</returns>
    /// <exception cref="McpInvalidParamsException">
    /// When the request matches no document or too many.
    /// </exception>
    public static int Find(IReadOnlyList<string> titles, string requested)
    {
        if (titles.Count == 0)
        {
            throw new McpInvalidParamsException("No documents are open in Revit.");
        }

        var wanted = requested.Trim();
        // Trimming applies to the request only; titles are compared as they stand, ignoring case.
        var exact = IndexesWhere(titles, t => string.Equals(t, wanted, StringComparison.OrdinalIgnoreCase));
        if (exact.Count == 1)
        {
            return exact[0];
        }

        // Several exact matches, which only case differences allow, are not widened by dropping
        // extensions but reported as ambiguous.
        var withoutExtension = exact.Count > 0
            ? exact
            : IndexesWhere(titles, t =>
                string.Equals(WithoutExtension(t), WithoutExtension(wanted), StringComparison.OrdinalIgnoreCase));
        if (withoutExtension.Count == 1)
        {
            return withoutExtension[0];
        }

        if (withoutExtension.Count > 1)
        {
            throw new McpInvalidParamsException(
                $"Several open documents match '{requested}': "
                + $"{string.Join(", ", withoutExtension.Select(i => titles[i]))}. "
                + "Use the exact title from lormetra_get_context.");
        }

        throw new McpInvalidParamsException(
            $"Document '{requested}' is not open. Open documents: {string.Join(", ", titles)}.");
    }

    private static List<int> IndexesWhere(IReadOnlyList<string> titles, Func<string, bool> match)
    {
        var indexes = new List<int>();
        for (var i = 0; i < titles.Count; i++)
        {
            if (match(titles[i]))
            {
                indexes.Add(i);
            }
        }

        return indexes;
    }

    private static string WithoutExtension(string title)
    {
        foreach (var extension in new[] { ".rvt", ".rfa", ".rte", ".rft" })
        {
            if (title.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            {
                // Only one extension is removed, the first of the list that fits.
                return title[..^extension.Length];
            }
        }

        return title;
    }
}
