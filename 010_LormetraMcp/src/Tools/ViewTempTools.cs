using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// What an isolate call shows in the active view: elements, whole categories, or both.
    /// </summary>
    internal sealed class ViewTempTargetArguments
    {
        /// <summary>
        /// The elements to isolate, as the ids lormetra_query reports.
        /// </summary>
        [JsonPropertyName("elementIds")]
        public long[]? ElementIds { get; set; }

        /// <summary>
        /// Categories to isolate, by the name lormetra_list_categories reports ("Walls", "Doors").
        /// </summary>
        [JsonPropertyName("categories")]
        public string[]? Categories { get; set; }
    }

    /// <summary>
    /// What an arguments object asks of the active view, read and checked without a document so the rules
    /// are testable.
    /// </summary>
    internal readonly record struct ViewTempPlan(
        bool Reset,
        bool Isolate,
        IReadOnlyList<long> ElementIds,
        IReadOnlyList<string> Categories,
        bool UseSelection)
    {
        /// <summary>True when the call asked for nothing, which is reported rather than faked as a change.</summary>
        public bool IsEmpty => !Reset && !Isolate;
    }

    /// <summary>
    /// Arguments of an isolate-or-reset call on the active view; Parse turns them into a
    /// ViewTempPlan.
    /// </summary>
    internal sealed class ViewTempArguments : McpDocumentArguments
    {
        /// <summary>Most element ids one call isolates; a larger saved set is asked for in pieces.</summary>
        public const int MaxElementIds = 5000;

        /// <summary>Most category names one call isolates.</summary>
        public const int MaxCategories = 20;

        /// <summary>
        /// What to isolate. Leave it out while <see cref="Isolate"/> is true to isolate what is currently
        /// selected.
        /// </summary>
        [JsonPropertyName("target")]
        public ViewTempTargetArguments? Target { get; set; }

        /// <summary>
        /// True to isolate the target in the active view.
        /// </summary>
        [JsonPropertyName("isolate")]
        public bool? Isolate { get; set; }

        /// <summary>
        /// True to put the active view's isolation back; cannot be combined with isolate or target.
        /// </summary>
        [JsonPropertyName("reset")]
        public bool? Reset { get; set; }

        /// <summary>
        /// Reads and checks what the call asks for, which needs no document.
        ///
        /// Reset and isolate say opposite things, so asking for both is an error rather than a race the
        /// caller cannot see. A target without isolate is one too, and so is an empty list, where leaving
        /// <c>target</c> out is what "what is selected" means.
        /// </summary>
        public ViewTempPlan Parse()
        {
            IReadOnlyList<long> ids = Array.Empty<long>();
            IReadOnlyList<string> categories = Array.Empty<string>();
            // Null and false are treated the same, so leaving out either flag means "not asked".
            var reset = Reset == true;
            var isolate = Isolate == true;

            if (reset)
            {
                // Reset is checked first, so a call asking for both reset and isolate fails here
                // instead of isolating.
                if (isolate || Target is not null)
                {
                    throw new McpInvalidParamsException("Argument 'reset' cannot be combined with 'isolate' or 'target'.");
                }
                // A reset ignores every target list, so both stay empty and the selection is not
                // used.
                return new ViewTempPlan(true, false, ids, categories, false);
            }

            // Neither flag set gives an empty plan, which the caller reports as "nothing asked"
            // rather than treating as a change.
            if (!isolate)
            {
                if (Target is not null)
                {
                    throw new McpInvalidParamsException("Argument 'target' says what to show, but nothing is asked of it: pass 'isolate': true.");
                }
                return new ViewTempPlan(false, false, ids, categories, false);
            }

            ids = ParseIds(Target?.ElementIds);
            categories = ParseCategories(Target?.Categories);
            // The selection is used only when both lists are absent; lists that were present but
            // empty never get here because the parsers throw.
            return new ViewTempPlan(false, true, ids, categories, ids.Count == 0 && categories.Count == 0);
        }

        /// <summary>
        /// Null means "not given" and becomes an empty list; an empty array is refused so it is not
        /// mistaken for "use the selection".
        /// </summary>
        private static IReadOnlyList<long> ParseIds(long[]? ids)
        {
            if (ids is null)
            {
                return Array.Empty<long>();
            }
            if (ids.Length == 0)
            {
                throw new McpInvalidParamsException("Argument 'target.elementIds' must not be empty; leave it out to use the current selection.");
            }
            // The limit counts ids as sent, so 5001 ids with repeats are still refused before
            // duplicates are removed.
            if (ids.Length > MaxElementIds)
            {
                throw new McpInvalidParamsException($"Argument 'target.elementIds' may hold at most {MaxElementIds} ids.");
            }
            // Duplicates are dropped so one element counts once; example: [7, 7, 9] becomes [7,
            // 9].
            return ids.Distinct().ToArray();
        }

        private static IReadOnlyList<string> ParseCategories(string[]? categories)
        {
            if (categories is null)
            {
                return Array.Empty<string>();
            }
            if (categories.Length == 0)
            {
                throw new McpInvalidParamsException("Argument 'target.categories' must not be empty; leave it out to use the current selection.");
            }
            if (categories.Length > MaxCategories)
            {
                throw new McpInvalidParamsException($"Argument 'target.categories' may hold at most {MaxCategories} names.");
            }
            // Names are trimmed and null entries become blanks, so " Walls" and "Walls" end up the
            // same name.
            var names = categories.Select(c => (c ?? string.Empty).Trim()).ToArray();
            if (names.Any(n => n.Length == 0))
            {
                throw new McpInvalidParamsException("Argument 'target.categories' must hold category names, not blanks.");
            }
            // Duplicates are removed case-sensitively, so "Walls" and "walls" both stay.
            return names.Distinct(StringComparer.Ordinal).ToArray();
        }
    }

    /// <summary>
    /// How the view is currently isolated, as counts.
    /// </summary>
    internal sealed class ViewTempIsolation
    {
        /// <summary>
        /// A null count means nothing of that kind is isolated, which is different from zero.
        /// </summary>
        public ViewTempIsolation(int? elements, int? categories, bool setByThisTool)
        {
            Elements = elements;
            Categories = categories;
            SetByThisTool = setByThisTool;
        }

        /// <summary>
        /// How many elements are isolated; null when no element is isolated.
        /// </summary>
        [JsonPropertyName("elements")]
        public int? Elements { get; }

        /// <summary>Null when no whole category is isolated.</summary>
        [JsonPropertyName("categories")]
        public int? Categories { get; }

        /// <summary>
        /// True when this session last changed the isolation, as recorded in <see cref="ViewTempState"/>.
        /// </summary>
        [JsonPropertyName("setByThisTool")]
        public bool SetByThisTool { get; }
    }

    /// <summary>
    /// What a view-only call did to the model, including the ids of the elements it changed.
    /// </summary>
    internal sealed class ViewTempModelCheck
    {
        /// <summary>
        /// Most ids of ordinary model elements echoed: a selection can cover hundreds, and this call reports
        /// the change for the caller to know about, not a full list the caller then has to throw away.
        /// </summary>
        public const int MaxListedIds = 10;

        /// <summary>
        /// Splits the changed ids into the view's own record and everything else, so a view-only
        /// call can report its view changed without counting as a model change.
        /// </summary>
        public ViewTempModelCheck(IReadOnlyCollection<long> changedElementIds, bool modifiedBefore, bool modifiedAfter, long? viewId = null)
        {
            // False when no view id is given, even if the changed ids include one.
            ViewRecordChanged = viewId is { } ownId && changedElementIds.Contains(ownId);

            // With no view id every changed id is kept, because no long equals null.
            var rest = changedElementIds.Where(id => id != viewId).ToArray();
            ChangedElements = rest.Length;
            // Example: 25 changed ids give ChangedElements 25 but list only the first 10; no
            // changes give null instead of an empty array.
            ChangedElementIds = rest.Length == 0 ? null : rest.Take(MaxListedIds).ToArray();

            // Only a clean-to-dirty change counts, so a document that was already modified reports
            // false.
            MarkedModified = !modifiedBefore && modifiedAfter;
        }

        public static ViewTempModelCheck From(ModelWatchResult watch, long? viewId = null)
        {
            return new ViewTempModelCheck(watch.AllChangedElementIds, watch.ModifiedBefore, watch.ModifiedAfter, viewId);
        }

        /// <summary>
        /// True when an ordinary model element changed. A call that should have been view-only answers
        /// false here; <see cref="ViewRecordChanged"/> is reported apart.
        /// </summary>
        [JsonPropertyName("modelChanged")]
        public bool ModelChanged => ChangedElements > 0;

        /// <summary>
        /// True when the active view's own element record changed.
        /// </summary>
        [JsonPropertyName("viewRecordChanged")]
        public bool ViewRecordChanged { get; }

        /// <summary>Ordinary model elements the call changed.</summary>
        [JsonPropertyName("changedElements")]
        public int ChangedElements { get; }

        /// <summary>
        /// The ordinary model elements it changed, own view record excluded, capped at
        /// <see cref="MaxListedIds"/>; null when there are none.
        /// </summary>
        [JsonPropertyName("changedElementIds")]
        public IReadOnlyList<long>? ChangedElementIds { get; }

        /// <summary>
        /// True when the document started clean and is dirty now.
        /// </summary>
        [JsonPropertyName("documentMarkedModified")]
        public bool MarkedModified { get; }
    }

    /// <summary>
    /// Result of one isolate or reset call on the active view, ready to be serialized back to the
    /// caller.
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
            // Empty lists become null, so those properties carry null instead of an empty array.
            SkippedElementIds = skippedElementIds is { Count: > 0 } ? skippedElementIds : null;
            Model = model;
            RevertsWhen = revertsWhen;
            Warnings = warnings.Count > 0 ? warnings : null;
        }

        [JsonPropertyName("view")]
        public ViewInfo View { get; }

        /// <summary>What the view is like once the call has been made, whether or not anything changed.</summary>
        [JsonPropertyName("applied")]
        public IReadOnlyList<string> Applied { get; }

        [JsonPropertyName("isolate")]
        public ViewTempIsolation Isolate { get; }

        /// <summary>
        /// Ids that were named but skipped rather than failing the call; null when there were none.
        /// </summary>
        [JsonPropertyName("skippedElementIds")]
        public IReadOnlyList<long>? SkippedElementIds { get; }

        /// <summary>
        /// What this call did to the model, measured, carried here as data rather than only prose.
        /// </summary>
        [JsonPropertyName("model")]
        public ViewTempModelCheck Model { get; }

        /// <summary>
        /// What brings the view back.
        /// </summary>
        [JsonPropertyName("revertsWhen")]
        public string RevertsWhen { get; }

        /// <summary>
        /// Anything worth knowing about the call; null when there is none.
        /// </summary>
        [JsonPropertyName("warnings")]
        public IReadOnlyList<string>? Warnings { get; }
    }

    /// <summary>
    /// One view's isolation as left by this session, in counts rather than the things themselves: enough to
    /// say how many, without making up what was isolated.
    /// </summary>
    internal readonly record struct ViewTempEntry(int Elements, int Categories);

    /// <summary>
    /// The isolation this session left in each view, kept across calls in one Revit session.
    ///
    /// Keyed by document and then by view, with the document passed in rather than read from UIDocument,
    /// so it can be tested without a running Revit.
    /// </summary>
    internal sealed class ViewTempState
    {
        private readonly object _lock = new();
        /// <summary>
        /// Keyed by document name and view id together, so the same view id in two documents is
        /// tracked separately.
        /// </summary>
        private readonly Dictionary<(string Document, long ViewId), ViewTempEntry> _entries = new();

        /// <summary>Records that this session now isolates in the view, or replaces what it isolates there.</summary>
        public void Isolated(string document, long viewId, int elements, int categories)
        {
            // The same lock guards every read and write, since calls can reach this shared
            // dictionary from more than one thread.
            lock (_lock)
            {
                // Overwrites any earlier entry, so only the latest isolation of a view is
                // remembered.
                _entries[(document, viewId)] = new ViewTempEntry(elements, categories);
            }
        }

        /// <summary>What this session last isolated in the view, or null if it never did.</summary>
        public ViewTempEntry? Get(string document, long viewId)
        {
            lock (_lock)
            {
                return _entries.TryGetValue((document, viewId), out var entry) ? entry : null;
            }
        }

        /// <summary>
        /// Forgets one view, once restore has put it back. True when something had changed it this session.
        /// </summary>
        public bool Remove(string document, long viewId)
        {
            lock (_lock)
            {
                return _entries.Remove((document, viewId));
            }
        }

        /// <summary>
        /// Drops every view recorded against the document, for when it closes, so a next document that
        /// reuses the name does not get the old one's isolation from <see cref="Get"/>.
        /// </summary>
        public void Forget(string document)
        {
            lock (_lock)
            {
                // The matching keys are copied to an array first, because removing from a
                // Dictionary while enumerating its keys throws.
                foreach (var key in _entries.Keys.Where(k => k.Document == document).ToArray())
                {
                    _entries.Remove(key);
                }
            }
        }

        /// <summary>For tests.</summary>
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
    }
}
