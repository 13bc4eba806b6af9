/*
 * Immutable, JSON-serialisable snapshot shapes of a document and its active view, plus the plan of
 * a fingerprint request. Each section class fixes its values in its constructor, and the
 * attributes set the JSON property names. Fingerprint gathers the sections, and Flatten turns them
 * into a string dictionary keyed by dotted paths. Id lists are sorted when built, so the same
 * state gives the same lists and the same flattened values whatever order the ids arrived in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools;

// Serialised shapes of the fingerprint.

internal sealed class FingerprintDocument
{
    public FingerprintDocument(string title, bool isModified)
    {
        Title = title;
        IsModified = isModified;
    }

    [JsonPropertyName("title")]
    public string Title { get; }

    [JsonPropertyName("isModified")]
    public bool IsModified { get; }
}

internal sealed class FingerprintView
{
    public FingerprintView(long id, string name, string type)
    {
        Id = id;
        Name = name;
        Type = type;
    }

    [JsonPropertyName("id")]
    public long Id { get; }

    [JsonPropertyName("name")]
    public string Name { get; }

    [JsonPropertyName("type")]
    public string Type { get; }
}

internal sealed class FingerprintSelection
{
    public FingerprintSelection(IEnumerable<long> ids)
    {
        // Sorted ascending and copied into an array once, so later changes to the source sequence
        // do not reach the snapshot. For example, ids 30, 5, 12 are stored as 5, 12, 30.
        Ids = ids.OrderBy(i => i).ToArray();
    }

    [JsonPropertyName("count")]
    public int Count => Ids.Count;

    [JsonPropertyName("ids")]
    public IReadOnlyList<long> Ids { get; }
}

internal sealed class FingerprintViewSettings
{
    public FingerprintViewSettings(
        bool temporaryIsolation,
        bool temporaryViewProperties,
        string detailLevel,
        string displayStyle,
        int? categoryOverrides,
        int? hiddenCategories,
        long? viewTemplateId)
    {
        TemporaryIsolation = temporaryIsolation;
        TemporaryViewProperties = temporaryViewProperties;
        DetailLevel = detailLevel;
        DisplayStyle = displayStyle;
        CategoryOverrides = categoryOverrides;
        HiddenCategories = hiddenCategories;
        ViewTemplateId = viewTemplateId;
    }

    [JsonPropertyName("temporaryIsolation")]
    public bool TemporaryIsolation { get; }

    [JsonPropertyName("temporaryViewProperties")]
    public bool TemporaryViewProperties { get; }

    /// <summary>
    /// Flatten writes a null here as "(unavailable)", as it does for DisplayStyle.
    /// </summary>
    [JsonPropertyName("detailLevel")]
    public string? DetailLevel { get; }

    [JsonPropertyName("displayStyle")]
    public string? DisplayStyle { get; }

    // null - unavailable in this Revit version.
    [JsonPropertyName("categoryOverrides")]
    public int? CategoryOverrides { get; }

    /// <summary>
    /// A null flattens as "(unavailable)", the same as CategoryOverrides.
    /// </summary>
    [JsonPropertyName("hiddenCategories")]
    public int? HiddenCategories { get; }

    // null - no view template.
    [JsonPropertyName("viewTemplateId")]
    public long? ViewTemplateId { get; }
}

internal sealed class FingerprintWorksets
{
    public FingerprintWorksets(int count, IEnumerable<long> openIds)
    {
        // The count is passed in on its own and is not derived from OpenIds, so it may differ from
        // the number of open ids.
        Count = count;
        OpenIds = openIds.OrderBy(i => i).ToArray();
    }

    [JsonPropertyName("count")]
    public int Count { get; }

    [JsonPropertyName("openIds")]
    public IReadOnlyList<long> OpenIds { get; }
}

internal sealed class FingerprintLink
{
    public FingerprintLink(long id, string status)
    {
        Id = id;
        Status = status;
    }

    [JsonPropertyName("id")]
    public long Id { get; }

    [JsonPropertyName("status")]
    public string Status { get; }
}

internal sealed class FingerprintLinks
{
    public FingerprintLinks(IEnumerable<FingerprintLink> items)
    {
        // Ordered by id, so Items serialises in a stable order.
        Items = items.OrderBy(i => i.Id).ToArray();
    }

    [JsonPropertyName("count")]
    public int Count => Items.Count;

    [JsonPropertyName("items")]
    public IReadOnlyList<FingerprintLink> Items { get; }
}

internal sealed class FingerprintFull
{
    public FingerprintFull(
        int total,
        IReadOnlyDictionary<string, int> categories,
        int? elementOverrides)
    {
        Total = total;
        Categories = categories;
        ElementOverrides = elementOverrides;
    }

    [JsonPropertyName("total")]
    public int Total { get; }

    [JsonPropertyName("categories")]
    public IReadOnlyDictionary<string, int> Categories { get; }

    /// <summary>
    /// A null flattens as "(unavailable)".
    /// </summary>
    [JsonPropertyName("elementOverrides")]
    public int? ElementOverrides { get; }
}

/// <summary>
/// Snapshot of the document and view state. Members unavailable in the version of the
/// host are null.
/// </summary>
internal sealed class Fingerprint
{
    /// <summary>
    /// Marker values used by Flatten. None means a section or reference is absent, Unavailable
    /// means the host gave no value, and Present means a section exists.
    /// </summary>
    public const string None = "(none)";
    public const string Unavailable = "(unavailable)";
    public const string Present = "present";

    public Fingerprint(
        FingerprintLevel level,
        bool partial,
        FingerprintDocument document,
        int openDocuments,
        FingerprintView? view,
        FingerprintSelection selection,
        FingerprintViewSettings? viewSettings,
        FingerprintWorksets? worksets,
        FingerprintLinks links,
        FingerprintFull? full)
    {
        Level = level;
        Partial = partial;
        Document = document;
        OpenDocuments = openDocuments;
        View = view;
        Selection = selection;
        ViewSettings = viewSettings;
        Worksets = worksets;
        Links = links;
        Full = full;
    }

    [JsonIgnore]
    public FingerprintLevel Level { get; }

    /// <summary>
    /// Any level other than Full is written as "quick". Level itself is excluded from the JSON.
    /// </summary>
    [JsonPropertyName("level")]
    public string LevelName => Level == FingerprintLevel.Full ? "full" : "quick";

    [JsonPropertyName("partial")]
    public bool Partial { get; }

    [JsonPropertyName("document")]
    public FingerprintDocument Document { get; }

    [JsonPropertyName("openDocuments")]
    public int OpenDocuments { get; }

    [JsonPropertyName("view")]
    public FingerprintView? View { get; }

    [JsonPropertyName("selection")]
    public FingerprintSelection Selection { get; }

    [JsonPropertyName("viewSettings")]
    public FingerprintViewSettings? ViewSettings { get; }

    [JsonPropertyName("worksets")]
    public FingerprintWorksets? Worksets { get; }

    [JsonPropertyName("links")]
    public FingerprintLinks Links { get; }

    [JsonPropertyName("full")]
    public FingerprintFull? Full { get; }

    /// <summary>One entry per property, flattened for comparison.</summary>
    public IReadOnlyDictionary<string, string> Flatten()
    {
        // These entries exist in every flattened snapshot. Other sections add keys only when they
        // are present, so a change shows as a changed value, an added key or a removed key.
        var result = new Dictionary<string, string>
        {
            ["document.title"] = Document.Title,
            ["document.isModified"] = Bool(Document.IsModified),
            ["openDocuments"] = Number(OpenDocuments),
            ["view"] = View == null ? None : Present
        };

        // The "view" entry above already records None or Present, so a view that appears or
        // disappears changes that value as well as the id, name and type keys.
        if (View != null)
        {
            result["view.id"] = Number(View.Id);
            result["view.name"] = View.Name;
            result["view.type"] = View.Type;
        }

        result["selection.count"] = Number(Selection.Count);
        result["selection.ids"] = Join(Selection.Ids);

        // No marker key is written for missing settings. When ViewSettings is null, its keys are
        // simply absent, unlike worksets, which record None.
        var detail = ViewSettings;
        if (detail is not null)
        {
            result["viewSettings.temporaryIsolation"] = Bool(detail.TemporaryIsolation);
            result["viewSettings.temporaryViewProperties"] = Bool(detail.TemporaryViewProperties);
            result["viewSettings.detailLevel"] = detail.DetailLevel ?? Unavailable;
            result["viewSettings.displayStyle"] = detail.DisplayStyle ?? Unavailable;
            result["viewSettings.categoryOverrides"] = detail.CategoryOverrides is { } overrides ? Number(overrides) : Unavailable;
            result["viewSettings.hiddenCategories"] = detail.HiddenCategories is { } h ? Number(h) : Unavailable;
            // A null template id means there is no template, so it becomes None rather than
            // Unavailable.
            result["viewSettings.viewTemplateId"] = detail.ViewTemplateId is { } t ? Number(t) : None;
        }

        if (Worksets == null)
        {
            result["worksets"] = None;
        }
        else
        {
            result["worksets"] = Present;
            result["worksets.count"] = Number(Worksets.Count);
            result["worksets.open"] = Join(Worksets.OpenIds);
        }

        result["links.count"] = Number(Links.Count);
        // Each link becomes its own key. For example, id 4711 with status "Loaded" gives
        // "links.4711" = "Loaded". A repeated id overwrites the earlier entry through the indexer
        // instead of throwing.
        foreach (var item in Links.Items)
            result[$"links.{Number(item.Id)}"] = item.Status;

        if (Full is { } full)
        {
            result["full.total"] = Number(full.Total);
            // Category names become part of the key, for example "full.categories.Walls" = "12".
            // The ordinal sort only fixes the order in which the keys are added.
            foreach (var category in full.Categories.OrderBy(c => c.Key, StringComparer.Ordinal))
                result[$"full.categories.{category.Key}"] = Number(category.Value);

            result["full.elementOverrides"] = full.ElementOverrides is { } o ? Number(o) : Unavailable;
        }

        return result;
    }

    private static string Bool(bool value) => value ? "true" : "false";

    /// <summary>
    /// The invariant culture keeps the digits free of culture-specific formatting, so snapshots
    /// made under different cultures give the same text. Int values widen to long here.
    /// </summary>
    private static string Number(long value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// The ids are joined with commas and no spaces, for example 5, 12, 30 gives "5,12,30". An
    /// empty sequence gives an empty string.
    /// </summary>
    private static string Join(IEnumerable<long> ids) => string.Join(",", ids.Select(Number));
}

/// <summary>
/// What a fingerprint request does: the capture level and deadline, a name to save the
/// result under, a saved one to compare with, and whether to forget a saved one.
/// </summary>
internal readonly record struct FingerprintPlan(
    FingerprintLevel Level,
    TimeSpan Deadline,
    string? Save,
    string? CompareTo,
    bool Forget);
