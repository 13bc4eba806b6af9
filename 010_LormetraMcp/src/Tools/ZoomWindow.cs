using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;
/**
 * ZoomWindow.cs holds the Revit-free parts of 'revit_zoom' and 'revit_views':
 * the named frames saved per document, and the filtered, paged view list.
 *
 * JsonPropertyName rather than a C# name, to keep the published lower-camel
 * spelling on the wire.
 */
namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// A view and the zoom corners saved for it.
    /// </summary>
    internal readonly record struct ViewFrame(long ViewId, ZoomCorners Corners);

    /// <summary>
    /// Named frames, kept apart per document.
    /// </summary>
    internal sealed class ViewFrameStore
    {
        /// <summary>
        /// The cap counts frames of all documents together, not per document.
        /// </summary>
        public const int MaxFrames = 100;

        /// <summary>
        /// Case-insensitive keys make "Plan A" and "plan a" the same frame, within the same
        /// document.
        /// </summary>
        private readonly Dictionary<string, ViewFrame> _frames =
            new Dictionary<string, ViewFrame>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Remembers a frame under a name, overwriting one with the same name.
        /// </summary>
        public void Save(string document, string name, ViewFrame frame)
        {
            string key = Key(document, name);
            // Overwriting an existing name is allowed at the cap; only a new name past 100 frames
            // is refused.
            if (!_frames.ContainsKey(key) && _frames.Count >= MaxFrames)
            {
                throw new Protocol.McpInvalidParamsException(
                    "Too many saved frames (at most "
                    + MaxFrames.ToString(CultureInfo.InvariantCulture)
                    + "). Reuse a frame name to overwrite an old one.");
            }
            _frames[key] = frame;
        }

        /// <summary>
        /// The frame under a name, false when that is not yet a frame.
        /// </summary>
        public bool TryGet(string document, string name, out ViewFrame frame)
        {
            return _frames.TryGetValue(Key(document, name), out frame);
        }

        /// <summary>
        /// One dictionary holds every document's frames, the document part keeping
        /// them apart.
        /// </summary>
        private static string Key(string document, string name)
        {
            // A null or blank name throws from both Save and TryGet, so lookups of an empty name
            // fail instead of returning false.
            string lookup = (name ?? string.Empty).Trim();
            if (lookup.Length == 0)
            {
                throw new Protocol.McpInvalidParamsException(
                    "Argument 'name' must not be empty.");
            }
            // The newline separates document and name: "doc" and "A" give "doc\nA". Names are
            // trimmed, so " A " and "A" match.
            return document + "\n" + lookup;
        }
    }

    // -------------------------------------------------------------------
    // Revit-free pieces of the 'revit_views' answer
    // -------------------------------------------------------------------

    /// <summary>
    /// How many views of one kind a model holds.
    /// </summary>
    internal sealed class ViewTypeCount
    {
        public ViewTypeCount(string viewType, int count)
        {
            ViewType = viewType;
            Count = count;
        }

        /// <summary>
        /// The kind label exactly as Revit names it, e.g. "FloorPlan".
        /// </summary>
        [JsonPropertyName("viewType")]
        public string ViewType
        {
            get;
        }

        [JsonPropertyName("count")]
        public int Count
        {
            get;
        }
    }

    /// <summary>
    /// One page of the views passing a filter, plus the unpaged context.
    /// </summary>
    /// <remarks>
    /// Total is the number of views before the page is cut, so a caller tells a
    /// complete listing from a truncated one without a second call; TypeCounts lets
    /// it widen the filter the same way.
    /// </remarks>
    internal sealed class ViewListResult
    {
        public ViewListResult(IReadOnlyList<ViewInfo> views, int total,
            IReadOnlyList<ViewTypeCount> typeCounts)
        {
            Views = views;
            Total = total;
            TypeCounts = typeCounts;
        }

        [JsonPropertyName("views")]
        public IReadOnlyList<ViewInfo> Views
        {
            get;
        }

        [JsonPropertyName("total")]
        public int Total
        {
            get;
        }

        /// <summary>
        /// True when the page is cut short, so a reader never mistakes a safeguarded
        /// answer for the whole model.
        /// </summary>
        [JsonPropertyName("truncated")]
        public bool Truncated
        {
            get
            {
                // Total counts matches before the page is cut, so 120 matches with limit 50 gives
                // Truncated true.
                return Total > Views.Count;
            }
        }

        [JsonPropertyName("viewTypes")]
        public IReadOnlyList<ViewTypeCount> TypeCounts
        {
            get;
        }
    }

    /// <summary>
    /// Sorting, filtering and paging the views on a model, kept free of the Revit
    /// SDK so it is testable.
    /// </summary>
    /// <remarks>
    /// The type and name filters are literal substrings, case-insensitive. 'total'
    /// counts every qualifying view even when the page is cut, so a caller can
    /// always tell a safeguarded answer from the whole thing. The type counts cover
    /// every view of the document, so a caller can widen the filter without a
    /// second call.
    /// </remarks>
    internal static class ViewList
    {
        /// <summary>
        /// The default page size.
        /// </summary>
        public const int DefaultLimit = 50;
        /// <summary>
        /// MaxLimit is not applied in Build; the limit is used as given.
        /// </summary>
        public const int MaxLimit = 200;

        /// <summary>
        /// <paramref name="views"/> need not arrive sorted or filtered; the result does
        /// not depend on the order they came in.
        /// </summary>
        public static ViewListResult Build(
            IReadOnlyList<ViewCandidate> views, string type, string name,
            int? limit)
        {
            string wantedType = NormalizeType(type);
            string wantedName = name?.Trim();

            // Names sort case-insensitively, and ties fall back to Id, so equal names still list
            // in a fixed order whatever the input order.
            ViewCandidate[] sorted = views
                .Where(v => string.IsNullOrEmpty(wantedType)
                            || v.ViewType.IndexOf(
                                wantedType, StringComparison.OrdinalIgnoreCase)
                               >= 0)
                .Where(v => string.IsNullOrEmpty(wantedName)
                            || v.Name.IndexOf(
                                wantedName, StringComparison.OrdinalIgnoreCase)
                               >= 0)
                .OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase)
                .ThenBy(v => v.Id)
                .ToArray();

            // The composition of every view in the document, unfiltered: it is
            // how a caller discovers which 'type' labels the model uses, and how it
            // knows a widened filter is worth another call.
            ViewTypeCount[] typeCounts = views
                .GroupBy(v => v.ViewType, StringComparer.Ordinal)
                .OrderBy(g => g.Key, StringComparer.Ordinal)
                .Select(g => new ViewTypeCount(g.Key, g.Count()))
                .ToArray();

            // A null limit takes 50; a limit of zero or below yields no views while Total still
            // counts every match.
            return new ViewListResult(
                sorted
                    .Take(limit.GetValueOrDefault(DefaultLimit))
                    .Select(v => new ViewInfo(v.Id, v.Name, v.ViewType))
                    .ToArray(),
                sorted.Length,
                typeCounts);
        }

        /// <summary>
        /// The readable answer, not a JSON dump.
        /// </summary>
        public static string Text(ViewListResult result)
        {
            var sb = new StringBuilder();
            // Total is zero when the filter matched nothing or the document has no views; in the
            // latter case the type list is empty.
            if (result.Total == 0)
            {
                // A filter that matches nothing is answered with what there is to
                // match, not with 'found those, 0' and no way forward.
                sb.Append("No views match. View types in this document: ")
                  .Append(string.Join(", ", result.TypeCounts.Select(
                      t => t.ViewType + " ("
                           + t.Count.ToString(CultureInfo.InvariantCulture)
                           + ")"))).Append('.');
                return sb.ToString();
            }
            string total = result.Total.ToString(CultureInfo.InvariantCulture);
            sb.Append("Found ").Append(total).Append(" view(s)");
            if (result.Truncated)
            {
                // Example: 120 matches with limit 50 reads "Found 120 view(s); first 50 of 120
                // listed".
                sb.Append("; first ")
                  .Append(result.Views.Count.ToString(CultureInfo.InvariantCulture))
                  .Append(" of ").Append(total)
                  .Append(" listed (narrow the search with 'name' or 'type', "
                          + "or raise 'limit')");
            }
            sb.Append(':');
            foreach (ViewInfo view in result.Views)
            {
                sb.Append("\n- ").Append(view.Name)
                  .Append(" (").Append(view.ViewType)
                  .Append(", id ")
                  .Append(view.Id.ToString(CultureInfo.InvariantCulture))
                  .Append(')');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Maps "3D" to Revit's own label "ThreeD"; every other label is taken as
        /// Revit spells it.
        /// </summary>
        private static string NormalizeType(string type)
        {
            // The type is only trimmed, so labels other than "3D" must be spelled as Revit does;
            // matching is still a case-insensitive substring, so "plan" finds "FloorPlan".
            string wanted = type?.Trim();
            return string.Equals(wanted, "3D", StringComparison.OrdinalIgnoreCase)
                ? "ThreeD"
                : wanted;
        }
    }
}
