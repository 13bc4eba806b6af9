/*
 * Probes how Revit's temporary hide/isolate mode and temporary view properties mode behave in one
 * view, with each step appending one human-readable fact to a shared list of lines.
 * ProbeHideIsolate runs isolate/disable pairs in three ways in turn: inside a transaction that is
 * rolled back, with no transaction, and inside committed transactions.
 * ProbeTemporaryViewProperties records the view's detail level, override colour and section box,
 * enters the mode, changes all three, leaves the mode, and compares the results with the recorded
 * values through Verdict. Done turns the collected lines into the tool result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Lormetra.Mcp.Revit
{
    internal sealed partial class LormetraDevViewProbeTool : Tools.McpTool<DevViewProbeArguments>
    {
        /// <summary>
        /// The input schema has no properties, which matches the empty DevViewProbeArguments; the
        /// three annotation flags are passed positionally as readOnly, destructive and idempotent,
        /// all false.
        /// </summary>
        public LormetraDevViewProbeTool() : base(new Protocol.ToolDefinition("lormetra_dev_view_probe", "Probe temporary view modes",
            "Development only. In the active view of a self-test model copy, measures how Revit's temporary hide/isolate and " +
            "temporary view properties modes behave (transaction needed, document changed, detail level / override / section " +
            "box taken back). Reports facts, one line each; rolls everything back. Refuses documents outside the self-test " +
            "folder (%LocalAppData%\\Lormetra\\Mcp\\selftest).",
            "{\"type\":\"object\",\"properties\":{}}",
            new Protocol.ToolAnnotations(false, false, false), null, true)) { }

        /// <summary>
        /// Every line ends with the hide/isolate state read back after its step, so the list shows
        /// whether each way of calling actually changed the view.
        /// </summary>
        private static void ProbeHideIsolate(Document document, View view, Element element, List<string> lines)
        {
            // The single-element id list is shared by every isolate call below, so all three
            // variants isolate the same element.
            ICollection<ElementId> ids = new List<ElementId> { element.Id };

            // Isolate in a transaction, read the view back, then revert the transaction.
            lines.Add(Measure(document, "isolate in a transaction that is ROLLED BACK",
                () => InRolledBackTransaction(document, () => view.IsolateElementsTemporary(ids))) +
                "; active=" + Safe(() => view.IsTemporaryHideIsolateActive()));
            // GetValueOrDefault turns an unreadable (null) state into false, so the disable
            // attempt runs only when the mode is known to have survived the rollback.
            if (Safe(() => view.IsTemporaryHideIsolateActive()).GetValueOrDefault())
            {
                lines.Add(Measure(document, "disable in a transaction that is ROLLED BACK",
                    () => InRolledBackTransaction(document, () => view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate))) +
                    "; active=" + Safe(() => view.IsTemporaryHideIsolateActive()));
                // A committed cleanup runs only if disabling inside a rolled-back transaction also
                // left the mode on, so the unguarded isolate that follows starts from an inactive
                // view.
                if (Safe(() => view.IsTemporaryHideIsolateActive()).GetValueOrDefault())
                {
                    lines.Add(Measure(document, "clean up: disable IN a committed transaction",
                        () => LormetraViewTempTool.InTransaction(document, "Lormetra probe cleanup",
                            () => view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate))) +
                        "; active=" + Safe(() => view.IsTemporaryHideIsolateActive()));
                }
            }

            // Same, without any transaction.
            lines.Add(Measure(document, "isolate WITHOUT a transaction",
                () => view.IsolateElementsTemporary(ids)) + "; active=" + Safe(() => view.IsTemporaryHideIsolateActive()));
            // This disable undoes the isolate just made without a transaction, before the
            // committed variant is tried.
            lines.Add(Measure(document, "disable WITHOUT a transaction",
                () => view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate)) +
                "; active=" + Safe(() => view.IsTemporaryHideIsolateActive()));

            // In a transaction that is committed.
            lines.Add(Measure(document, "isolate IN a transaction",
                () => LormetraViewTempTool.InTransaction(document, "Lormetra probe isolate",
                    () => view.IsolateElementsTemporary(ids))) +
                "; active=" + Safe(() => view.IsTemporaryHideIsolateActive()));
            lines.Add(Measure(document, "disable IN a transaction",
                () => LormetraViewTempTool.InTransaction(document, "Lormetra probe disable",
                    () => view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate))) +
                "; active=" + Safe(() => view.IsTemporaryHideIsolateActive()));
        }

        /// <summary>
        /// Enters the temporary view properties mode with a template, edits the view inside the
        /// mode, then leaves the mode and reports for each property whether the value from before
        /// the mode came back.
        /// </summary>
        private static void ProbeTemporaryViewProperties(Autodesk.Revit.UI.UIDocument ui, Document document, View view, Element element, List<string> lines)
        {
            ElementId templateId = view.ViewTemplateId;
            bool hasTemplate = templateId != ElementId.InvalidElementId;
            lines.Add("view template of the view: " + (hasTemplate ? RevitIds.ToLong(templateId).ToString() : "none"));
            // When the view has no template, the first template in the model that
            // IsValidViewTemplate accepts for this view is used instead.
            if (!hasTemplate)
                templateId = new FilteredElementCollector(document).OfClass(typeof(View)).Cast<View>()
                    .Where(v => v.IsTemplate && Safe(() => view.IsValidViewTemplate(v.Id)).GetValueOrDefault())
                    .Select(v => v.Id).FirstOrDefault() ?? ElementId.InvalidElementId;
            // FirstOrDefault yields null when nothing matches, and the ?? above maps that to
            // InvalidElementId, so this check covers both "no own template" and "none usable".
            if (templateId == ElementId.InvalidElementId)
            {
                lines.Add("no usable view template in the model: the temporary view properties mode cannot be probed here");
                return;
            }
            lines.Add("template used for the probe: " + RevitIds.ToLong(templateId) + " (" + (hasTemplate ? "the view's own" : "another one") +
                "); CanEnableTemporaryViewPropertiesMode()=" + Safe(() => view.CanEnableTemporaryViewPropertiesMode()));

            // These values are captured before the mode is enabled and serve as the baseline for
            // the Verdict comparisons at the end.
            string beforeDetail = Safe(() => view.DetailLevel.ToString());
            bool? beforeOverride = Safe(() => view.GetElementOverrides(element.Id).ProjectionLineColor.IsValid);
            View3D view3d = view as View3D;
            // The section box exists only on 3D views; null here is later reported as "n/a".
            bool? beforeSection = view3d == null ? (bool?)null : Safe(() => view3d.IsSectionBoxActive);
            lines.Add("before: detail level=" + beforeDetail + ", override colour set=" + beforeOverride +
                ", section box active=" + (beforeSection.HasValue ? beforeSection.Value.ToString() : "n/a (not 3D)"));

            lines.Add(Measure(document, "enable temporary view properties",
                () => LormetraViewTempTool.InTransaction(document, "Lormetra probe enable", () => view.EnableTemporaryViewPropertiesMode(templateId))) +
                "; in mode=" + Safe(() => view.IsInTemporaryViewMode(TemporaryViewMode.TemporaryViewProperties)) +
                "; detail level now=" + Safe(() => view.DetailLevel.ToString()));
            // The remaining steps only make sense inside the mode, so the probe stops once the
            // mode is known not to have started.
            if (!Safe(() => view.IsInTemporaryViewMode(TemporaryViewMode.TemporaryViewProperties)).GetValueOrDefault())
            {
                lines.Add("the mode did not start: nothing more to probe");
                return;
            }

            // The toggle always produces a different level: Fine becomes Coarse, and Coarse or
            // Medium becomes Fine, so a change that outlives the mode shows up in Verdict.
            lines.Add(Measure(document, "set a detail level inside the mode",
                () => LormetraViewTempTool.InTransaction(document, "Lormetra probe detail",
                    () => view.DetailLevel = view.DetailLevel == ViewDetailLevel.Fine ? ViewDetailLevel.Coarse : ViewDetailLevel.Fine)) +
                "; detail level now=" + Safe(() => view.DetailLevel.ToString()));
            lines.Add(Measure(document, "set an element colour override inside the mode",
                () => LormetraViewTempTool.InTransaction(document, "Lormetra probe override",
                    () => view.SetElementOverrides(element.Id, new OverrideGraphicSettings().SetProjectionLineColor(new Color(255, 0, 0))))) +
                "; colour set now=" + Safe(() => view.GetElementOverrides(element.Id).ProjectionLineColor.IsValid));
            // Flipping the flag guarantees the value differs from the baseline while the mode is
            // active.
            if (view3d != null)
            {
                lines.Add(Measure(document, "toggle the section box inside the mode",
                    () => LormetraViewTempTool.InTransaction(document, "Lormetra probe section box", () => view3d.IsSectionBoxActive = !view3d.IsSectionBoxActive)) +
                    "; section box active now=" + Safe(() => view3d.IsSectionBoxActive));
            }

            lines.Add(Measure(document, "disable temporary view properties",
                () => LormetraViewTempTool.InTransaction(document, "Lormetra probe disable properties",
                    () => view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryViewProperties))) +
                "; in mode=" + Safe(() => view.IsInTemporaryViewMode(TemporaryViewMode.TemporaryViewProperties)));
            // Read only after the mode is disabled, so each value reflects what stayed in the
            // view.
            string afterDetail = Safe(() => view.DetailLevel.ToString());
            bool? afterOverride = Safe(() => view.GetElementOverrides(element.Id).ProjectionLineColor.IsValid);
            bool? afterSection = view3d == null ? (bool?)null : Safe(() => view3d.IsSectionBoxActive);
            lines.Add("after:  detail level=" + afterDetail + " (" + Verdict(beforeDetail, afterDetail) +
                "), override colour set=" + afterOverride + " (" + Verdict(beforeOverride, afterOverride) +
                "), section box active=" + (afterSection.HasValue ? afterSection.Value.ToString() : "n/a") + " (" +
                (view3d == null ? "n/a" : Verdict(beforeSection, afterSection)) + ")");
        }

        /// <summary>
        /// RollBack sits in finally, so the view changes are discarded even when the action throws,
        /// and the exception still propagates once the rollback is done.
        /// </summary>
        private static void InRolledBackTransaction(Document document, Action action)
        {
            using (Transaction transaction = new Transaction(document, "Lormetra probe (rolled back)"))
            {
                transaction.Start();
                try
                {
                    action();
                }
                finally
                {
                    transaction.RollBack();
                }
            }
        }

        /// <summary>
        /// object.Equals compares by value, and two nulls count as equal, so a property unreadable
        /// both before and after is reported as restored.
        /// </summary>
        private static string Verdict<T>(T before, T after) => Equals(before, after) ? "RESTORED by Revit" : "NOT restored: stays in the view";

        /// <summary>
        /// The text content is the lines joined by newlines, and the structured part carries the
        /// same list.
        /// </summary>
        private static Protocol.ToolCallResult Done(IReadOnlyList<string> lines) =>
            Protocol.ToolCallResult.Structured(string.Join("\n", lines), new ViewProbeReport(lines));
    }
}
