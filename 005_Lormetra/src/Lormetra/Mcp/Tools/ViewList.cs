using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lormetra.Mcp.Tools;

/// <summary>One kind of view and how many views of that kind the document holds, counted before any filter is applied so an empty answer still says what the document does contain.</summary>
internal sealed class ViewTypeCount
{
    /// <param name="viewType">Revit's <c>ViewType</c> name.</param>
    /// <param name="count">How many views of that kind the document holds.</param>
    public ViewTypeCount(string viewType, int count)
    {
        ViewType = viewType;
        Count = count;
    }

    /// <summary>Revit's <c>ViewType</c> name.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("viewType")]
    public string ViewType { get; }

    /// <summary>How many views have it.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("count")]
    public int Count { get; }
}

/// <summary>
/// The views a call asked for: at most <c>limit</c> of them, plus the count before the cut and a breakdown of every kind of view in the document.
/// </summary>
internal sealed class ViewListResult
{
    /// <param name="views">The views in this page, already filtered and ordered.</param>
    /// <param name="total">How many views matched before <paramref name="views"/> was cut to the caller's limit.</param>
    /// <param name="typeCounts">The breakdown of every kind of view in the document.</param>
    public ViewListResult(IReadOnlyList<ViewInfo> views, int total, IReadOnlyList<ViewTypeCount> typeCounts)
    {
        Views = views;
        Total = total;
        TypeCounts = typeCounts;
    }

    /// <summary>The views that were not cut off, in name order.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("views")]
    public IReadOnlyList<ViewInfo> Views { get; }

    /// <summary>How many views matched before the cut, so a caller can tell <c>views.Count</c> is not the whole story.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("total")]
    public int Total { get; }

    /// <summary>True when <see cref="Total"/> is larger than what was listed.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("truncated")]
    public bool Truncated => Total > Views.Count;

    /// <summary>Every kind of view in the document, so an empty search can still ask for something the document actually holds.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("viewTypes")]
    public IReadOnlyList<ViewTypeCount> TypeCounts { get; }
}

/// <summary>
/// Filters and orders the views a call asked for: one kind, one name, a sort and a cap, so a model with a few hundred sheets and details does not return them all to be scanned client-side.
/// </summary>
internal static class ViewList
{
    /// <summary>
    /// Enough for a client to list into its answer, small enough not to be the "every sheet in the document" answer the tool exists to avoid.
    /// </summary>
    public const int DefaultLimit = 50;

    /// <summary>The most a caller may ask for at once.</summary>
    public const int MaxLimit = 200;

    /// <summary>
    /// Filters and orders first, then counts and takes, so the total and the listed views describe the same list.
    /// The ordering is ordinal case-insensitive over name, with ties broken by id, so the same document gives the same list on every host.
    /// </summary>
    /// <param name="views">The document's views, in the order the host returned them.</param>
    /// <param name="type">The kind of view to keep, as Revit names it (for example <c>FloorPlan</c> or <c>ThreeD</c>), matched as a substring ignoring case; <c>3D</c> means <c>ThreeD</c>.</param>
    /// <param name="name">A substring to keep views by, matched ignoring case.</param>
    /// <param name="limit">The most views to list; defaults to <see cref="DefaultLimit"/>.</param>
    public static ViewListResult Build(IReadOnlyList<ViewCandidate> views, string? type, string? name, int? limit)
    {
        string? wantedType = NormalizeType(type);
        // A blank name trims to empty and then filters nothing, the same as an absent one.
        string? wantedName = name?.Trim();

        // Type and name must both match. For example, type "Plan" with name "Level" keeps a
        // FloorPlan or CeilingPlan view named "Level 1".
        ViewCandidate[] ordered = views
            .Where(v => string.IsNullOrEmpty(wantedType) || v.ViewType.IndexOf(wantedType, StringComparison.OrdinalIgnoreCase) >= 0)
            .Where(v => string.IsNullOrEmpty(wantedName) || v.Name.IndexOf(wantedName, StringComparison.OrdinalIgnoreCase) >= 0)
            .OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(v => v.Id)
            .ToArray();

        // The counts use every view, not the filtered ones, and group by exact case, so
        // "FloorPlan" and "floorplan" would count as two kinds.
        ViewTypeCount[] counts = views
            .GroupBy(v => v.ViewType, StringComparer.Ordinal)
            .OrderBy(g => g.Key, StringComparer.Ordinal)
            .Select(g => new ViewTypeCount(g.Key, g.Count()))
            .ToArray();

        ViewInfo[] listed = ordered
            .Take(limit ?? DefaultLimit)
            .Select(v => new ViewInfo(v.Id, v.Name, v.ViewType))
            .ToArray();

        // The total counts the ordered array before the cut. With 230 matches and the default
        // limit it gives 50 listed, a total of 230, and truncated set to true.
        return new ViewListResult(listed, ordered.Length, counts);
    }

    /// <summary>
    /// Maps the <c>3D</c> a caller reaches for to Revit's enum name <c>ThreeD</c>.
    /// </summary>
    private static string? NormalizeType(string? type)
    {
        string? trimmed = type?.Trim();

        // Revit writes the 3D view `ThreeD` in the enum; asking for `3D` is the natural thing to say and means the same kind of view.
        return string.Equals(trimmed, "3D", StringComparison.OrdinalIgnoreCase) ? "ThreeD" : trimmed;
    }

    /// <summary>
    /// The plain text of a listing, with numbers in the invariant culture, and a breakdown instead of a bare "Found 0 views." when the filters matched nothing.
    /// </summary>
    public static string Text(ViewListResult result)
    {
        var text = new StringBuilder();

        // With zero matches the breakdown is the whole answer, so the caller can retry with a type
        // the document actually holds.
        if (result.Total == 0)
        {
            text.Append("No views match. View types in this document: ")
                .Append(string.Join(", ", result.TypeCounts.Select(t => t.ViewType + " (" + t.Count.ToString(CultureInfo.InvariantCulture) + ")")))
                .Append('.');
            return text.ToString();
        }

        // Formatted once so the two places it appears in the sentence cannot read differently.
        string matched = result.Total.ToString(CultureInfo.InvariantCulture);

        text.Append("Found ")
            .Append(matched)
            .Append(" view(s)");

        // For example, 230 matches with 50 listed reads "Found 230 view(s); first 50 of 230 listed
        // (...):".
        if (result.Truncated)
        {
            text.Append("; first ")
                .Append(result.Views.Count.ToString(CultureInfo.InvariantCulture))
                .Append(" of ")
                .Append(matched)
                .Append(" listed (narrow the search with 'name' or 'type', or raise 'limit')");
        }

        text.Append(':');

        foreach (ViewInfo view in result.Views)
        {
            text.Append("\n- ")
                .Append(view.Name)
                .Append(" (")
                .Append(view.ViewType)
                .Append(", id ")
                .Append(view.Id.ToString(CultureInfo.InvariantCulture))
                .Append(')');
        }

        return text.ToString();
    }
}

/// <summary>One view as the host reports it, before it is turned into a <see cref="ViewInfo"/> for the listing.</summary>
/// <param name="Id">The view's element id.</param>
/// <param name="Name">The view's name the host reports.</param>
/// <param name="ViewType">Revit's <c>ViewType</c> name, for the breakdown and the type filter. Empty when the host does not say, which makes a type filter match nothing.</param>
internal readonly record struct ViewCandidate(long Id, string Name, string ViewType = "");
