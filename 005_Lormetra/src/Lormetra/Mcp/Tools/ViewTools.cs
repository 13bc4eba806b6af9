using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// Arguments for <c>lormetra_open_view</c>: which view to make active, identified by its name.
    /// </summary>
    internal sealed class OpenViewArguments : McpDocumentArguments
    {
        [JsonPropertyName("view"), JsonRequired]
        public string View { get; set; } = string.Empty;
    }

    /// <summary>
    /// Arguments for <c>lormetra_list_views</c>: how much of the document's view list to return, and how to
    /// narrow it so a large model is not sent in full.
    /// </summary>
    internal sealed class ListViewsArguments : McpDocumentArguments
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("limit")]
        public int? Limit { get; set; }

        /// <summary>
        /// Checks the value without parsing it: <see cref="int"/> already says the type, so what is left
        /// to refuse is a count below 1 or above 200.
        /// </summary>
        public void Validate()
        {
            // A missing limit passes untouched; the default is applied wherever the list is built.
            if (Limit is int requested && (requested < 1 || requested > 200))
            {
                throw new McpInvalidParamsException(
                    "Argument 'limit' must be a whole number from 1 to " + 200 + ".");
            }
        }
    }

    /// <summary>
    /// Arguments for <c>lormetra_zoom_to_elements</c>: which elements to fill the view with, and an optional
    /// scale.
    /// </summary>
    internal sealed class ZoomToElementsArguments : McpDocumentArguments
    {
        public const int MaxElementIds = 1000;

        [JsonPropertyName("elementIds")]
        public long[] ElementIds { get; set; }

        /// <summary>
        /// The view scale to apply; left out to keep the view as it is.
        /// </summary>
        [JsonPropertyName("scale")]
        public double? Scale { get; set; }

        /// <summary>
        /// Checks the call's shape without resolving any element, so a caller that names nothing to look
        /// at is refused before it costs a round trip to Revit.
        /// </summary>
        public void Validate()
        {
            // Null and empty differ: null means the current selection, while an empty array would
            // ask for nothing and is refused.
            if (ElementIds is not null && ElementIds.Length == 0)
            {
                throw new McpInvalidParamsException(
                    "Argument 'elementIds' must not be empty; leave it out to use the current selection.");
            }
            if (ElementIds is not null && ElementIds.Length > MaxElementIds)
            {
                throw new McpInvalidParamsException("Argument 'elementIds' may hold at most " + MaxElementIds + " ids.");
            }
            // Scale is checked here too so a bad scale fails before any element is resolved.
            Tools.ZoomMath.CheckScale(Scale);
        }
    }

    /// <summary>
    /// Arguments for <c>lormetra_zoom</c>: the factor to zoom by. Kept separate from
    /// <see cref="ZoomToElementsArguments"/> because this tool has no element to walk to, so it must not
    /// be offered <c>elementIds</c> in its schema at all.
    /// </summary>
    internal sealed class ZoomArguments : McpDocumentArguments
    {
        [JsonPropertyName("factor"), JsonRequired]
        public double Factor { get; set; }

        public void Validate()
        {
            Tools.ZoomMath.CheckFactor(Factor);
        }
    }

    /// <summary>
    /// Arguments for <c>lormetra_view_frame</c>: which of the two directions the call takes, and the name to
    /// file the framing under.
    /// </summary>
    internal sealed class ViewFrameArguments : McpDocumentArguments
    {
        [JsonPropertyName("action"), JsonRequired]
        public string Action { get; set; } = string.Empty;

        [JsonPropertyName("name"), JsonRequired]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The action named by <see cref="Action"/>, refusing any other word.
        /// </summary>
        public ViewFrameAction ParseAction()
        {
            // Trimmed and case-blind, so " Save " is accepted as save.
            var action = (Action ?? string.Empty).Trim();
            if (string.Equals(action, "save", StringComparison.OrdinalIgnoreCase))
            {
                return ViewFrameAction.Save;
            }
            if (string.Equals(action, "restore", StringComparison.OrdinalIgnoreCase))
            {
                return ViewFrameAction.Restore;
            }
            throw new McpInvalidParamsException("Argument 'action' must be 'save' or 'restore'.");
        }
    }

    /// <summary>
    /// What <c>lormetra_view_temp</c> should show: the element ids and category names to isolate.
    /// </summary>
    internal sealed class ViewTempTargetArguments
    {
        [JsonPropertyName("elementIds")]
        public long[] ElementIds { get; set; }

        [JsonPropertyName("categories")]
        public string[] Categories { get; set; }
    }

    /// <summary>
    /// What <c>lormetra_view_temp</c> has been asked to do from one argument object: whether it is
    /// starting with a clear, whether it is setting a view, what it is setting it to, and whether the
    /// caller took the current selection rather than naming anything to show.
    /// </summary>
    internal readonly record struct ViewTempPlan(
        bool Reset,
        bool Isolate,
        IReadOnlyList<long> ElementIds,
        IReadOnlyList<string> Categories,
        bool UseSelection)
    {
        /// <summary>
        /// Neither a reset nor an isolation is asked for.
        /// </summary>
        public bool IsEmpty => !Reset && !Isolate;
    }

    /// <summary>
    /// Arguments for <c>lormetra_view_temp</c>: whether to clear the tool's own changes, and what to set in
    /// their place. A reset cannot be combined with an isolation or a target.
    /// </summary>
    internal sealed class ViewTempArguments : McpDocumentArguments
    {
        /// <summary>
        /// The most element ids one call will isolate.
        /// </summary>
        public const int MaxElementIds = 5000;

        /// <summary>
        /// The most category names one call will isolate.
        /// </summary>
        public const int MaxCategories = 20;

        [JsonPropertyName("target")]
        public ViewTempTargetArguments Target { get; set; }

        [JsonPropertyName("isolate")]
        public bool? Isolate { get; set; }

        [JsonPropertyName("reset")]
        public bool? Reset { get; set; }

        /// <summary>
        /// What the arguments ask of the active view. An isolation that names nothing isolates the
        /// current selection, so that case is left for the tool to resolve against a document.
        /// </summary>
        public ViewTempPlan Parse()
        {
            bool reset = Reset ?? false;
            bool isolate = Isolate ?? false;
            // Target being present counts even when it names nothing, so a reset with an empty
            // target object is still refused.
            if (reset && (isolate || Target is not null))
            {
                throw new McpInvalidParamsException(
                    "Argument 'reset' cannot be combined with 'isolate' or 'target'.");
            }
            if (reset)
            {
                // A reset carries no targets, and UseSelection stays false so the tool does not
                // reach for the selection while clearing.
                return new ViewTempPlan(reset, isolate, Array.Empty<long>(), Array.Empty<string>(), UseSelection: false);
            }
            if (!isolate)
            {
                // A target on its own would say what to show with no instruction to do so, and isolating
                // is the only thing the tool can do with one.
                if (Target is not null)
                {
                    throw new McpInvalidParamsException(
                        "Argument 'target' says what to show, but nothing is asked of it: pass 'isolate': true.");
                }
                // Neither reset nor isolate yields a plan whose IsEmpty is true; the tool decides
                // what to do with it.
                return new ViewTempPlan(reset, isolate, Array.Empty<long>(), Array.Empty<string>(), UseSelection: false);
            }

            IReadOnlyList<long> ids = ParseIds(Target?.ElementIds);
            IReadOnlyList<string> categories = ParseCategories(Target?.Categories);
            // The selection is used only when both lists come back empty, which after the checks
            // below means both were left out.
            return new ViewTempPlan(reset, isolate, ids, categories, UseSelection: ids.Count == 0 && categories.Count == 0);
        }

        private static IReadOnlyList<long> ParseIds(long[] ids)
        {
            if (ids is null)
            {
                return Array.Empty<long>();
            }
            // An empty array is refused rather than read as "use the selection", which is reserved
            // for leaving the field out.
            if (ids.Length == 0)
            {
                throw new McpInvalidParamsException(
                    "Argument 'target.elementIds' must not be empty; leave it out to use the current selection.");
            }
            // The limit applies to the ids as sent, before duplicates are removed, so 6000 copies
            // of one id are still refused.
            if (ids.Length > MaxElementIds)
            {
                throw new McpInvalidParamsException(
                    "Argument 'target.elementIds' may hold at most " + MaxElementIds + " ids.");
            }
            // Duplicates are dropped so counts reported back reflect distinct elements.
            return ids.Distinct().ToArray();
        }

        private static IReadOnlyList<string> ParseCategories(string[] categories)
        {
            if (categories is null)
            {
                return Array.Empty<string>();
            }
            if (categories.Length == 0)
            {
                throw new McpInvalidParamsException(
                    "Argument 'target.categories' must not be empty; leave it out to use the current selection.");
            }
            if (categories.Length > MaxCategories)
            {
                throw new McpInvalidParamsException(
                    "Argument 'target.categories' may hold at most " + MaxCategories + " names.");
            }

            // Null entries become empty and then fail the blank check below rather than throwing.
            string[] names = categories.Select(c => (c ?? string.Empty).Trim()).ToArray();
            if (names.Any(n => n.Length == 0))
            {
                throw new McpInvalidParamsException("Argument 'target.categories' must hold category names, not blanks.");
            }
            // Names are deduplicated ordinally after trimming, so "Walls" and " Walls" merge but
            // "walls" stays separate.
            return names.Distinct(StringComparer.Ordinal).ToArray();
        }
    }

    /// <summary>
    /// The isolation standing over a view: how many elements and categories it keeps, and whether this
    /// tool set it.
    /// </summary>
    internal sealed class ViewTempIsolation
    {
        public ViewTempIsolation(int? elements, int? categories, bool setByThisTool)
        {
            Elements = elements;
            Categories = categories;
            SetByThisTool = setByThisTool;
        }

        [JsonPropertyName("elements")]
        public int? Elements { get; }

        [JsonPropertyName("categories")]
        public int? Categories { get; }

        [JsonPropertyName("setByThisTool")]
        public bool SetByThisTool { get; }
    }

    /// <summary>
    /// Whether a view change also changed the model, measured around one write: the elements that
    /// changed besides the view, and whether the document became marked as modified.
    /// </summary>
    internal sealed class ViewTempModelCheck
    {
        /// <summary>
        /// Most changed-element ids a result lists, so a widespread change does not flood the reply.
        /// </summary>
        public const int MaxListedIds = 10;

        /// <param name="viewId">
        /// The id of the view the change was made in, left out where there is not one. It is not counted
        /// among the changed elements; <see cref="ViewRecordChanged"/> says whether it was in
        /// <paramref name="changedElementIds"/>.
        /// </param>
        public ViewTempModelCheck(
            IReadOnlyCollection<long> changedElementIds,
            bool modifiedBefore,
            bool modifiedAfter,
            long? viewId = null)
        {
            // The view is recorded apart, since a view change is expected to touch the view record
            // and should not count as a model change.
            ViewRecordChanged = viewId is long id && changedElementIds.Contains(id);
            // With no view id the comparison never matches and every changed id is kept.
            var changed = changedElementIds.Where(id => id!=viewId).ToArray();
            ChangedElements = changed.Length;
            // Null rather than an empty list when nothing changed, so the field drops out of the
            // reply when null values are omitted; the count still gives the full total beyond the
            // first 10.
            ChangedElementIds = changed.Length > 0 ? changed.Take(MaxListedIds).ToArray() : null;
            // Only a clear-to-set transition counts; a document already modified before the write
            // never reports true.
            MarkedModified = !modifiedBefore && modifiedAfter;
        }

        /// <summary>
        /// Reads a watch taken around a view change.
        /// </summary>
        public static ViewTempModelCheck From(ModelWatchResult watch, long? viewId = null)
        {
            return new ViewTempModelCheck(watch.AllChangedElementIds, watch.ModifiedBefore, watch.ModifiedAfter, viewId);
        }

        [JsonPropertyName("modelChanged")]
        public bool ModelChanged => ChangedElements > 0;

        /// <summary>
        /// Whether the view itself was among the changed elements.
        /// </summary>
        [JsonPropertyName("viewRecordChanged")]
        public bool ViewRecordChanged { get; }

        /// <summary>
        /// Elements other than the view that changed, measured around this write alone.
        /// </summary>
        [JsonPropertyName("changedElements")]
        public int ChangedElements { get; }

        [JsonPropertyName("changedElementIds")]
        public IReadOnlyList<long> ChangedElementIds { get; }

        /// <summary>
        /// Whether the change raised the document's modified flag where it had been clear.
        /// </summary>
        [JsonPropertyName("documentMarkedModified")]
        public bool MarkedModified { get; }
    }

    /// <summary>
    /// What was asked for, what reached the view, and how to put it back.
    /// </summary>
    internal sealed class ViewTempResult
    {
        public ViewTempResult(
            ViewInfo view,
            IReadOnlyList<string> applied,
            ViewTempIsolation isolate,
            IReadOnlyList<long> skippedElementIds,
            ViewTempModelCheck model,
            string revertsWhen,
            IReadOnlyList<string> warnings)
        {
            View = view;
            Applied = applied;
            Isolate = isolate;
            // Null or empty both become null, so a reply with nothing skipped carries no empty
            // list.
            SkippedElementIds = skippedElementIds is { Count: > 0 } ? skippedElementIds : null;
            Model = model;
            RevertsWhen = revertsWhen;
            // Unlike the skipped ids, warnings must not be null; an empty list becomes null.
            Warnings = warnings.Count > 0 ? warnings : null;
        }

        [JsonPropertyName("view")]
        public ViewInfo View { get; }

        [JsonPropertyName("applied")]
        public IReadOnlyList<string> Applied { get; }

        [JsonPropertyName("isolate")]
        public ViewTempIsolation Isolate { get; }

        /// <summary>
        /// The ids asked for that were left out of the isolation; <c>null</c> when there are none.
        /// </summary>
        [JsonPropertyName("skippedElementIds")]
        public IReadOnlyList<long> SkippedElementIds { get; }

        [JsonPropertyName("model")]
        public ViewTempModelCheck Model { get; }

        [JsonPropertyName("revertsWhen")]
        public string RevertsWhen { get; }

        [JsonPropertyName("warnings")]
        public IReadOnlyList<string> Warnings { get; }
    }

    /// <summary>
    /// What was asked of one view's temporary state: how many elements and categories a call isolated
    /// it to.
    /// </summary>
    internal readonly record struct ViewTempEntry(int Elements, int Categories);

    /// <summary>
    /// What <c>lormetra_view_temp</c> has isolated per view this session, keyed by document and view id.
    /// </summary>
    internal sealed class ViewTempState
    {
        /// <summary>
        /// Records an isolation <c>lormetra_view_temp</c> just set. A second call on a view overwrites the
        /// first.
        /// </summary>
        /// <param name="document">
        /// The identity of the document the view belongs to. View ids repeat from one document to the
        /// next, so a state without this would have a later document inherit an earlier one's isolation.
        /// </param>
        public void Isolated(string document, long viewId, int elements, int categories)
        {
            lock (_lock)
            {
                // The key pairs document and view, so equal view ids in two documents keep
                // separate records.
                _entries[(document, viewId)] = new ViewTempEntry(elements, categories);
            }
        }

        /// <summary>
        /// What this session isolated the view to, or <c>null</c> where this session's calls have not
        /// touched it.
        /// </summary>
        public ViewTempEntry? Get(string document, long viewId)
        {
            lock (_lock)
            {
                return _entries.TryGetValue((document, viewId), out ViewTempEntry entry) ? entry : null;
            }
        }

        /// <summary>
        /// Forgets the view's record, reporting whether there was one.
        /// </summary>
        public bool Remove(string document, long viewId)
        {
            lock (_lock)
            {
                return _entries.Remove((document, viewId));
            }
        }

        /// <summary>
        /// Forgets every view recorded for the named document.
        /// </summary>
        public void Forget(string document)
        {
            lock (_lock)
            {
                // Keys are copied to an array first because removing from the dictionary while
                // enumerating its keys would throw.
                foreach ((string Document, long ViewId) key in _entries.Keys.Where(k => k.Document == document).ToArray())
                {
                    _entries.Remove(key);
                }
            }
        }

        /// <summary>The number of views recorded.</summary>
        public int Count
        {
            get
            {
                lock (_lock)
                {
                    return _entries.Count;
                }
            }
        }

        /// <summary>
        /// Every read and write of the dictionary goes through this lock, since Dictionary is not
        /// safe for concurrent use.
        /// </summary>
        private readonly object _lock = new object();
        private readonly Dictionary<(string Document, long ViewId), ViewTempEntry> _entries = new();
    }
}
