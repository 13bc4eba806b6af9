/*
 * Gives an MCP client a Revit tool that temporarily isolates elements or categories in the active
 * view and reports or clears that isolation. Execute parses the arguments into a plan, checks that
 * the view supports temporary hide/isolate, and runs either the reset path or the isolate path
 * inside a ModelWatch, so any element change Revit reports during the call becomes a warning.
 * Isolate reduces the requested ids and category names to what the view actually shows, switches
 * off any earlier temporary isolation, applies the new one in a transaction and records it in the
 * shared ViewTempState. Isolation reads that record back to tell this tool's isolation from one
 * the user made.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// Temporarily isolates elements or categories in the active view, so that only what is asked
    /// is shown, without selecting anything, and puts the view back with `reset`. It uses Revit's
    /// own temporary hide/isolate mode, which Revit shows with a blue frame around the view.
    /// `model` says whether a call changed anything in the model at all.
    /// </summary>
    internal sealed partial class LormetraViewTempTool : McpTool<ViewTempArguments>
    {
        public const string Name = "lormetra_view_temp";

        /// <summary>
        /// Passed unchanged into every result, so the caller always learns how to undo the
        /// isolation.
        /// </summary>
        private const string RevertsWhen = "Call lormetra_view_temp with reset true. Revit shows a blue frame "
            + "around the view while it is isolated; check 'model' for what the call changed.";
        /// <summary>
        /// Shared record keyed by document title and view id. Isolate writes to it, and both
        /// Isolate and Isolation read it to decide whether an active isolation came from this tool.
        /// </summary>
        private readonly ViewTempState _state;

        public LormetraViewTempTool(ViewTempState state)
            : base(new ToolDefinition(
                Name,
                "Temporary view settings",
                "Temporarily isolates elements or categories in the active view, so that only they are "
                    + "shown (no selection needed), and puts the view back with 'reset'. It uses Revit's own "
                    + "temporary hide/isolate mode (Revit draws a blue frame around the view while it is on). "
                    + "Without arguments it only reports the state. 'isolate': true shows only the 'target' "
                    + "(element ids and/or category names as in Revit or as OST_ names; without a target, "
                    + "the current selection). 'reset': true (alone) clears what this tool isolated in the "
                    + "active view; an isolation the user made by hand is never touched. The result's "
                    + "'model' says what Revit reported as changed during the call: it should change no "
                    + "element. Changes only what is shown on screen, not the model. Works in the active document.",
                "{\"type\":\"object\",\"properties\":{" +
                      "\"target\":{\"type\":\"object\",\"description\":\"What to show. Leave it out to use the current selection.\",\"properties\":{" +
                        "\"elementIds\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"},\"maxItems\":5000,\"description\":\"Element ids to show.\"}," +
                        "\"categories\":{\"type\":\"array\",\"items\":{\"type\":\"string\"},\"maxItems\":20,\"description\":\"Category names, for example Walls or OST_Walls.\"}" +
                      "}}," +
                      "\"isolate\":{\"type\":\"boolean\",\"description\":\"true: show only the target in the active view, temporarily.\"}," +
                      "\"reset\":{\"type\":\"boolean\",\"description\":\"true: put back what this tool changed in the active view. Use it alone.\"}," +
                      "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}" +
                    "}}",
                ViewNavigation.Annotations,
                null,
                false))
        {
            this._state = state;
        }

        protected override void Validate(ViewTempArguments arguments)
        {
            // Parse is run here only so that argument errors are raised during validation. Its
            // plan is discarded, and Execute parses again to get one.
            arguments.Parse();
        }

        protected override ToolCallResult Execute(ViewTempArguments arguments, McpToolContext context)
        {
            var host = context as RevitToolContext
                ?? throw new InvalidOperationException("lormetra_view_temp runs only inside Revit.");
            var plan = arguments.Parse();
            var (ui, document) = ViewNavigation.ResolveActive(host, arguments.Document);
            Autodesk.Revit.DB.View view = ui.ActiveView;
            // Checked before any transaction opens, so an unsuitable view fails without touching
            // the document.
            if (!view.CanUseTemporaryVisibilityModes())
            {
                throw new McpInvalidParamsException(
                    $"The active view '{view.Name}' ({view.ViewType}) does not support temporary hide/isolate. "
                        + "Open a plan, section or 3D view first (lormetra_open_view).");
            }

            var applied = new List<string>();
            var warnings = new List<string>();
            // Stays null unless the isolate path runs, so a reset or a report-only call returns no
            // unmatched list.
            IReadOnlyList<long> unmatched = null;
            ModelWatch watch;
            ViewTempModelCheck check;
            // Reset and isolate both run inside the watch. The check is built before the watch is
            // disposed, so it covers exactly the transactions of this call.
            using (watch = new ModelWatch(document))
            {
                // Reset wins over isolate. With neither flag set nothing is applied, and the call
                // only reports the current state.
                if (plan.Reset)
                {
                    Reset(document, view, applied, warnings);
                }
                else if (plan.Isolate)
                {
                    unmatched = Isolate(ui, document, view, plan, applied, warnings);
                }

                check = ViewTempModelCheck.From(watch.Result(), RevitIds.ToLong(view.Id));
            }

            // An element change is the stronger finding, so the plain modified-document warning is
            // given only when no element changed.
            if (check.ModelChanged)
            {
                warnings.Add(
                    $"Revit reported {check.ChangedElements} changed element(s) during this call "
                        + "(see 'model'): the change may not be purely temporary.");
            }
            else if (check.MarkedModified)
            {
                warnings.Add(
                    "Revit now counts the document as modified, although no element changed: it may "
                        + "ask to save the document on close.");
            }

            // Redraws the view so the new isolation state shows on screen before the result is
            // returned.
            ui.RefreshActiveView();
            ViewInfo info = ViewNavigation.Describe(view);
            var result = new ViewTempResult(
                info,
                applied,
                Isolation(document, view),
                unmatched,
                check,
                RevertsWhen,
                warnings);
            // A report-only call summarises the state from result.Isolate, which is null when no
            // temporary mode is on. Otherwise it lists the applied steps, for example "View 'Level
            // 1': isolate: 12 element(s)."
            string lead = applied.Count == 0
                ? $"View '{info.Name}': " + (result.Isolate == null ? "no temporary isolation." : "temporary isolation is on.")
                : $"View '{info.Name}': {string.Join("; ", applied)}.";
            return ToolCallResult.Structured(
                lead + (warnings.Count > 0 ? " " + string.Join(" ", warnings) : string.Empty),
                result);
        }

        private IReadOnlyList<long> Isolate(
            UIDocument ui,
            Document document,
            Autodesk.Revit.DB.View view,
            ViewTempPlan plan,
            List<string> applied,
            List<string> warnings)
        {
            long viewId = RevitIds.ToLong(view.Id);
            // Category names are matched only when some were given, against every category of the
            // document.
            IReadOnlyList<CategoryCandidate> categories = plan.Categories.Count > 0
                ? CategoryMatcher.FindAll(CategoryCandidates(document), plan.Categories)
                : Array.Empty<CategoryCandidate>();

            long[] elementIds = plan.UseSelection
                ? System.Linq.Enumerable.ToArray(
                    System.Linq.Enumerable.Select(ui.Selection.GetElementIds(), RevitIds.ToLong))
                : System.Linq.Enumerable.ToArray(plan.ElementIds);
            // An empty selection is an error only when the selection is the source. Explicit ids
            // are passed on as they are.
            if (plan.UseSelection && elementIds.Length == 0)
            {
                throw new McpInvalidParamsException(
                    "Nothing to isolate: pass 'target' or ask the user to select elements.");
            }

            var visible = new List<ElementId>();
            var unmatched = new List<long>();
            if (elementIds.Length > 0)
            {
                var all = new System.Collections.Generic.HashSet<ElementId>(
                    System.Linq.Enumerable.Select(elementIds, RevitIds.ToElementId));
                var shown = new System.Collections.Generic.HashSet<long>();
                // The collector scoped to the view returns only the requested elements the view
                // shows. For example, ids 10, 11 and 12 where only 10 and 12 are shown give
                // visible [10, 12] and unmatched [11].
                foreach (Element element in new FilteredElementCollector(document, view.Id)
                    .WherePasses(new ElementIdSetFilter(all)))
                {
                    shown.Add(RevitIds.ToLong(element.Id));
                    visible.Add(element.Id);
                }

                unmatched.AddRange(System.Linq.Enumerable.Where(elementIds, id => !shown.Contains(id)));
                // Failing when no id is visible is skipped when categories were given, because the
                // categories alone can still be isolated.
                if (visible.Count == 0 && categories.Count == 0)
                {
                    throw new McpInvalidParamsException(
                        $"None of the {elementIds.Length} elements is visible in the active view "
                            + $"'{view.Name}'. Open a view that shows them (lormetra_open_view).");
                }
            }

            if (view.IsTemporaryHideIsolateActive())
            {
                // A missing state entry means this tool did not make the active isolation, so the
                // user is warned that it will be replaced.
                if (_state.Get(document.Title, viewId) == null)
                {
                    warnings.Add(
                        "The view already had a temporary hide/isolate that the user made; it is replaced, "
                            + "and reset clears it.");
                }

                // Switched off in its own transaction before the new isolation is applied, so the
                // new isolation replaces the earlier one. This step lies outside the try below, so
                // its errors propagate as raised.
                LormetraViewTempTool.InTransaction(
                    document,
                    "Lormetra: reset temporary isolate",
                    () => view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate));
            }

            var categoryIds = System.Linq.Enumerable.ToList(
                System.Linq.Enumerable.Select(categories, c => RevitIds.ToElementId(c.Id)));
            try
            {
                // Ids and categories together cannot go through one Revit call, so the categories
                // are expanded to their visible non-type elements and merged with the id elements.
                // For example, 3 id elements plus 40 category elements, one of which is also an id
                // element, isolate 42.
                if (visible.Count > 0 && categoryIds.Count > 0)
                {
                    // Elements given by id are added to the elements of the listed categories.
                    ICollection<ElementId> byCategory = new FilteredElementCollector(document, view.Id)
                        .WherePasses(new ElementMulticategoryFilter(categoryIds))
                        .WhereElementIsNotElementType()
                        .ToElementIds();
                    var all = new System.Collections.Generic.HashSet<ElementId>(visible);
                    all.UnionWith(byCategory);
                    LormetraViewTempTool.InTransaction(
                        document,
                        "Lormetra: temporary isolate",
                        () => view.IsolateElementsTemporary(all));
                    applied.Add($"isolate: {all.Count} element(s) ({visible.Count} by id, the rest from "
                        + $"{categoryIds.Count} categor{(categoryIds.Count == 1 ? "y" : "ies")})");
                    // Records the counts under this document and view, so Isolation and a later
                    // isolate call recognise this isolation as the tool's own.
                    _state.Isolated(document.Title, viewId, all.Count, categoryIds.Count);
                }
                else if (visible.Count > 0)
                {
                    LormetraViewTempTool.InTransaction(
                        document,
                        "Lormetra: temporary isolate",
                        () => view.IsolateElementsTemporary(visible));
                    applied.Add($"isolate: {visible.Count} element(s)");
                    _state.Isolated(document.Title, viewId, visible.Count, 0);
                }
                else
                {
                    // Reached with only categories to show, which Revit isolates by category
                    // rather than element by element.
                    LormetraViewTempTool.InTransaction(
                        document,
                        "Lormetra: temporary isolate",
                        () => view.IsolateCategoriesTemporary(categoryIds));
                    applied.Add($"isolate: {categoryIds.Count} "
                        + $"categor{(categoryIds.Count == 1 ? "y" : "ies")}");
                    _state.Isolated(document.Title, viewId, 0, categoryIds.Count);
                }
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException exception)
            {
                throw new McpErrorException(McpErrorCodes.InternalError,
                    "Revit did not isolate the elements: " + exception.Message);
            }

            return unmatched;
        }

        private ViewTempIsolation Isolation(Document document, Autodesk.Revit.DB.View view)
        {
            // Null means no temporary isolation, which Execute turns into "no temporary
            // isolation." in its lead text.
            if (!view.IsTemporaryHideIsolateActive())
            {
                return null;
            }

            ViewTempEntry? entry = _state.Get(document.Title, RevitIds.ToLong(view.Id));
            // An active isolation without a state entry is reported with null counts and false,
            // marking it as not made by this tool.
            return new ViewTempIsolation(
                entry?.Elements,
                entry?.Categories,
                entry != null);
        }

        internal static void InTransaction(Document document, string name, Action action)
        {
            using (var transaction = new Transaction(document, name))
            {
                transaction.Start();
                // Any exception from the action rolls the transaction back before it is rethrown,
                // so the document is never left with an open transaction.
                try
                {
                    action();
                }
                catch
                {
                    transaction.RollBack();
                    throw;
                }

                TransactionStatus status = transaction.Commit();
                // Commit can return a status other than Committed without throwing, so that case
                // is turned into an explicit error.
                if (status != TransactionStatus.Committed)
                {
                    throw new McpErrorException(
                        McpErrorCodes.InternalError,
                        $"Revit did not accept the change ({status}).");
                }
            }
        }

        private static CategoryCandidate[] CategoryCandidates(Document document)
        {
            var candidates = new List<CategoryCandidate>();
            foreach (Category category in document.Settings.Categories)
            {
                long id = RevitIds.ToLong(category.Id);
                var builtIn = string.Empty;
                // Built-in categories have negative ids. The id is converted to BuiltInCategory,
                // and its enum name, such as OST_Walls, is kept only if the value is defined, so
                // names in that form can be matched as well as display names.
                if (id < 0 && Enum.ToObject(typeof(BuiltInCategory), id) is object value
                    && System.Enum.IsDefined(typeof(BuiltInCategory), value))
                {
                    builtIn = value.ToString() ?? string.Empty;
                }

                candidates.Add(new CategoryCandidate(id, category.Name, builtIn));
            }

            return candidates.ToArray();
        }
    }
}
