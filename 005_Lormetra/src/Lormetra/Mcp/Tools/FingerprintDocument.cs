using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools
{
    /// <summary>The open document.</summary>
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

    /// <summary>The active view.</summary>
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

        /// <summary>The Revit ViewType, conveyed as a string.</summary>
        [JsonPropertyName("type")]
        public string Type { get; }
    }

    /// <summary>The current selection.</summary>
    internal sealed class FingerprintSelection
    {
        public FingerprintSelection(IEnumerable<long> ids)
        {
            // Sorted so two selections with the same ids flatten to the same text whatever order
            // they were read in; a null sequence throws.
            Ids = ids.OrderBy(i => i).ToArray();
        }

        /// <summary>
        /// Derived from Ids, so the count can never disagree with the list.
        /// </summary>
        [JsonPropertyName("count")]
        public int Count => Ids.Count;

        [JsonPropertyName("ids")]
        public IReadOnlyList<long> Ids { get; }
    }

    /// <summary>
    /// What is set on the active view: temporary modes, detail level, display style,
    /// category overrides and the view template.
    /// </summary>
    internal sealed class FingerprintViewSettings
    {
        public FingerprintViewSettings(
            bool temporaryIsolation, bool temporaryViewProperties, string detailLevel,
            string displayStyle, int? categoryOverrides, int? hiddenCategories,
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

        /// <summary>The whole view is isolated into a temporary state.</summary>
        [JsonPropertyName("temporaryIsolation")]
        public bool TemporaryIsolation { get; }

        /// <summary>The view runs on temporary view properties.</summary>
        [JsonPropertyName("temporaryViewProperties")]
        public bool TemporaryViewProperties { get; }

        [JsonPropertyName("detailLevel")]
        public string DetailLevel { get; }

        [JsonPropertyName("displayStyle")]
        public string DisplayStyle { get; }

        /// <summary>How many categories have a visibility override of their own.</summary>
        [JsonPropertyName("categoryOverrides")]
        public int? CategoryOverrides { get; }

        /// <summary>
        /// Null when the hidden categories could not be read; it flattens to Unavailable rather
        /// than to a number.
        /// </summary>
        [JsonPropertyName("hiddenCategories")]
        public int? HiddenCategories { get; }

        /// <summary>Is there a view template at all, and which one - not what it assigns.</summary>
        [JsonPropertyName("viewTemplateId")]
        public long? ViewTemplateId { get; }
    }

    /// <summary>Which worksets are open. Workshared models only.</summary>
    internal sealed class FingerprintWorksets
    {
        public FingerprintWorksets(int count, IEnumerable<long> openIds)
        {
            Count = count;
            // Sorted for the same reason as the selection: the comparison is by text, so order
            // must not depend on reading order.
            OpenIds = openIds.OrderBy(i => i).ToArray();
        }

        [JsonPropertyName("count")]
        public int Count { get; }

        [JsonPropertyName("openIds")]
        public IReadOnlyList<long> OpenIds { get; }
    }

    /// <summary>One Revit link.</summary>
    internal sealed class FingerprintLink
    {
        public FingerprintLink(long id, string status)
        {
            Id = id;
            Status = status;
        }

        [JsonPropertyName("id")]
        public long Id { get; }

        /// <summary>The link's load status as a string.</summary>
        [JsonPropertyName("status")]
        public string Status { get; }
    }

    /// <summary>All Revit links of the document.</summary>
    internal sealed class FingerprintLinks
    {
        public FingerprintLinks(IEnumerable<FingerprintLink> items)
        {
            // Sorted by id so each link lands in the same place on both sides of a comparison.
            Items = items.OrderBy(i => i.Id).ToArray();
        }

        [JsonPropertyName("count")]
        public int Count => Items.Count;

        [JsonPropertyName("items")]
        public IReadOnlyList<FingerprintLink> Items { get; }
    }

    /// <summary>The counted counts. Only produced for <see cref="FingerprintLevel.Full"/>.</summary>
    internal sealed class FingerprintFull
    {
        /// <summary>
        /// The categories dictionary is kept as given; Flatten sorts its keys itself.
        /// </summary>
        public FingerprintFull(int total, IReadOnlyDictionary<string, int> categories, int? elementOverrides)
        {
            Total = total;
            Categories = categories;
            ElementOverrides = elementOverrides;
        }

        [JsonPropertyName("total")]
        public int Total { get; }

        /// <summary>Built-in categories only, keyed by BuiltInCategory as a string.</summary>
        [JsonPropertyName("categories")]
        public IReadOnlyDictionary<string, int> Categories { get; }

        /// <summary>
        /// How many element-level overrides are in place; null when they could not be read.
        /// </summary>
        [JsonPropertyName("elementOverrides")]
        public int? ElementOverrides { get; }
    }
}
