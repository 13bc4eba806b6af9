using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// What the agent can still change, read back from the document after it has tried:
    /// the document, the active view and its settings, the selection, worksets, links and,
    /// at the full level, the category counts.
    /// </summary>
    /// <remarks>
    /// Optional sections are null when the underlying state has none of that kind - no active
    /// view, a non-workshared model.
    /// </remarks>
    internal sealed class Fingerprint
    {
        public Fingerprint(
            FingerprintLevel level, bool partial, FingerprintDocument document, int openDocuments,
            FingerprintView view, FingerprintSelection selection, FingerprintViewSettings viewSettings,
            FingerprintWorksets worksets, FingerprintLinks links, FingerprintFull full)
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
        /// Only Full names itself; every other level value serialises as "quick".
        /// </summary>
        [JsonPropertyName("level")]
        public string LevelName => Level == FingerprintLevel.Full ? "full" : "quick";

        /// <summary>
        /// True when counting ran out of time.
        /// </summary>
        [JsonPropertyName("partial")]
        public bool Partial { get; }

        [JsonPropertyName("document")]
        public FingerprintDocument Document { get; }

        [JsonPropertyName("openDocuments")]
        public int OpenDocuments { get; }

        [JsonPropertyName("view")]
        public FingerprintView View { get; }

        [JsonPropertyName("selection")]
        public FingerprintSelection Selection { get; }

        [JsonPropertyName("viewSettings")]
        public FingerprintViewSettings ViewSettings { get; }

        [JsonPropertyName("worksets")]
        public FingerprintWorksets Worksets { get; }

        [JsonPropertyName("links")]
        public FingerprintLinks Links { get; }

        [JsonPropertyName("full")]
        public FingerprintFull Full { get; }

        /// <summary>
        /// Every field as a name and its value in text, the form two fingerprints are
        /// compared in.
        /// </summary>
        public IReadOnlyDictionary<string, string> Flatten()
        {
            // Document, Selection and Links are read without a null check, so they must always be
            // set; only View, ViewSettings, Worksets and Full may be null.
            Dictionary<string, string> fields = new Dictionary<string, string>
            {
                ["document.title"] = Document.Title,
                ["document.isModified"] = Bool(Document.IsModified),
                ["openDocuments"] = Number(OpenDocuments)
            };

            if (View == null)
            {
                // An explicit marker, so a view appearing or disappearing shows as one changed
                // field and not only as fields gone missing.
                fields["view"] = None;
            }
            else
            {
                fields["view"] = Present;
                fields["view.id"] = Number(View.Id);
                fields["view.name"] = View.Name;
                fields["view.type"] = View.Type;
            }

            fields["selection.count"] = Number(Selection.Count);
            fields["selection.ids"] = Join(Selection.Ids);

            // When ViewSettings is null none of its keys are written, and each then reads as None
            // against a side that has them.
            FingerprintViewSettings draws = ViewSettings;
            if (draws != null)
            {
                fields["viewSettings.temporaryIsolation"] = Bool(draws.TemporaryIsolation);
                fields["viewSettings.temporaryViewProperties"] = Bool(draws.TemporaryViewProperties);
                fields["viewSettings.detailLevel"] = draws.DetailLevel ?? Unavailable;
                fields["viewSettings.displayStyle"] = draws.DisplayStyle ?? Unavailable;
                fields["viewSettings.categoryOverrides"] = draws.CategoryOverrides.HasValue ? Number(draws.CategoryOverrides.Value) : Unavailable;
                fields["viewSettings.hiddenCategories"] = draws.HiddenCategories.HasValue ? Number(draws.HiddenCategories.Value) : Unavailable;
                // A missing template is None, not Unavailable: having no template is a real state,
                // not a failed read.
                fields["viewSettings.viewTemplateId"] = draws.ViewTemplateId.HasValue ? Number(draws.ViewTemplateId.Value) : None;
            }

            // A model without worksets gets a single marker instead of the section.
            if (Worksets == null)
            {
                fields["worksets"] = None;
            }
            else
            {
                fields["worksets"] = Present;
                fields["worksets.count"] = Number(Worksets.Count);
                fields["worksets.open"] = Join(Worksets.OpenIds);
            }

            fields["links.count"] = Number(Links.Count);
            foreach (FingerprintLink link in Links.Items)
            {
                // Keyed by link id, so an added or removed link becomes its own field, e.g.
                // "links.123" with None on the side that lacks it.
                fields["links." + Number(link.Id)] = link.Status;
            }

            // The counted layer, last - see FingerprintDiff.Compare. The whole group is skipped
            // there when one side lacks it.
            FingerprintFull counted = Full;
            if (counted != null)
            {
                fields["full.total"] = Number(counted.Total);
                // Ordinal order keeps the key sequence independent of culture and of the
                // dictionary's own order.
                foreach (KeyValuePair<string, int> entry in counted.Categories.OrderBy(c => c.Key, StringComparer.Ordinal))
                {
                    fields["full.categories." + entry.Key] = Number(entry.Value);
                }

                fields["full.elementOverrides"] = counted.ElementOverrides.HasValue ? Number(counted.ElementOverrides.Value) : Unavailable;
            }

            return fields;
        }

        private static string Bool(bool value) => value ? "true" : "false";

        /// <summary>
        /// Invariant culture so numbers flatten the same on every machine and compare equal as
        /// text.
        /// </summary>
        private static string Number(long value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Ids are joined without spaces, e.g. 3, 7 and 12 become "3,7,12"; an empty list becomes
        /// an empty string.
        /// </summary>
        private static string Join(IEnumerable<long> ids) => string.Join(",", ids.Select(Number));

        /// <summary>Something that is not there, as opposed to something that could not be read.</summary>
        public const string None = "(none)";

        /// <summary>A section that is there.</summary>
        public const string Present = "present";

        /// <summary>
        /// A value that could not be read.
        /// </summary>
        public const string Unavailable = "(unavailable)";
    }

    /// <summary>
    /// What a fingerprint request asks for, parsed from its arguments.
    /// </summary>
    internal readonly record struct FingerprintPlan(
        FingerprintLevel Level,
        TimeSpan Deadline,
        string Save,
        string CompareTo,
        bool Forget);
}
