/*
 * Runs only on a self-test model copy; if that copy has unsaved changes, it is saved first so the
 * later IsModified readings reflect the probe alone. The hide/isolate probe and then the temporary
 * view properties probe run inside one transaction group. A finally block rolls the group back
 * even if a probe throws. Each step goes through Measure, which records whether the action threw,
 * what the ModelWatch saw change, and how IsModified moved, and reads go through Safe, which turns
 * a throwing read into null. All findings go into one shared list, which is returned both as
 * newline-joined text and as a ViewProbeReport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Development helper: measures, on a throwaway copy of a self-test model, how Revit's temporary
/// hide/isolate and temporary view properties modes behave - whether they mark the document as
/// modified, ask for a transaction, and whether Revit takes each kind of change back when the mode
/// ends. Run it in the active view of a self-test model copy; each probe is rolled back.
/// </summary>
internal sealed class LormetraDevViewProbeTool : McpTool<DevViewProbeArguments>
{
  /// <summary>
  /// The input schema is an empty object because the probe takes no arguments; the annotations mark
  /// it as neither read-only, destructive nor idempotent, there is no output schema, and the final
  /// true marks it as development only.
  /// </summary>
  public LormetraDevViewProbeTool()
      : base(new ToolDefinition(
          "lormetra_dev_view_probe",
          "Probe temporary view modes",
          "Development only. In the active view of a self-test model copy, measures how Revit's temporary hide/isolate and temporary view properties modes behave (transaction needed, document changed, detail level / override / section box taken back). Reports facts, one line each; rolls everything back. Refuses documents outside the self-test folder (%LocalAppData%\\Lormetra\\Mcp\\selftest).",
          "{\"type\":\"object\",\"properties\":{}}",
          new ToolAnnotations(false, false, false),
          null,
          true))
  {
  }

  protected override ToolCallResult Execute(DevViewProbeArguments arguments, McpToolContext context)
  {
    // The cast assumes the host always passes a RevitToolContext; any other context type throws
    // InvalidCastException here.
    var (ui, document) = ViewNavigation.ResolveActive((RevitToolContext)context, null);
    // The refusal comes before anything is saved or changed, so a document outside the self-test
    // folder is never touched.
    if (!SelfTestDocuments.IsSelfTestCopy(document))
      return ToolCallResult.Error($"lormetra_dev_view_probe works only on a model copy from {Testing.SelfTestPaths.Root}; '{document.Title}' is open.");

    var view = ui.ActiveView;
    // Safe returns null if the read throws, and a null interpolates as an empty string, so a
    // failed read leaves the value blank instead of aborting the report.
    var lines = new List<string>
    {
      $"view '{view.Name}' ({view.ViewType}); CanUseTemporaryVisibilityModes={Safe(() => view.CanUseTemporaryVisibilityModes())}; IsModified at start={document.IsModified}",
    };
    // The element must have a category because the report line below reads Category.Name.
    var element = new FilteredElementCollector(document, view.Id)
        .WhereElementIsNotElementType()
        .FirstOrDefault(e => e.Category != null);
    if (element == null)
    {
      lines.Add("the view shows no element: nothing to probe");
      return Done(lines);
    }
    lines.Add($"probe element {element.Id.ToLong()} ({element.Category.Name}); the view element itself is {view.Id.ToLong()}");

    // Save first, so the check below measures what the probe does.
    if (document.IsModified)
    {
      try
      {
        // After a successful save IsModified should start false, so any later true can be traced
        // to a probe step.
        document.Save();
        lines.Add($"the test copy was saved first: IsModified={document.IsModified}");
      }
      catch (Exception exception) when (exception is Autodesk.Revit.Exceptions.ApplicationException or InvalidOperationException)
      {
        // A failed save does not stop the probe; the line only warns that the IsModified readings
        // cannot be trusted.
        lines.Add($"the test copy could not be saved first ({exception.Message}): IsModified below is not informative");
      }
    }

    // Everything below runs inside a transaction group that is rolled back.
    using var group = new TransactionGroup(document, "Lormetra probe (rolled back)");
    // Transactions committed inside the started group are still undone when the group is rolled
    // back.
    group.Start();
    try
    {
      ProbeHideIsolate(document, view, element, lines);
      ProbeTemporaryViewProperties(ui, document, view, element, lines);
    }
    finally
    {
      // This is recorded before RollBack, so the two IsModified lines show the group's effect side
      // by side.
      lines.Add($"rolling the group back; IsModified before rollback={document.IsModified}");
      group.RollBack();
      lines.Add($"IsModified after rollback={document.IsModified}; hide/isolate active={Safe(() => view.IsTemporaryHideIsolateActive())}; temporary view properties active={Safe(() => view.IsInTemporaryViewMode(TemporaryViewMode.TemporaryViewProperties))}");
    }

    return Done(lines);
  }

  private static void ProbeHideIsolate(Document document, View view, Element element, List<string> lines)
  {
    // The steps come in three enable/disable pairs: inside a rolled-back transaction, without any
    // transaction, and inside a committed transaction.
    var ids = new List<ElementId> { element.Id };

    lines.Add(Measure(document, "isolate in a transaction that is ROLLED BACK", () => InRolledBackTransaction(document, () => view.IsolateElementsTemporary(ids))) + $"; active={Safe(() => view.IsTemporaryHideIsolateActive())}");
    // Safe yields bool?, so comparing with true treats a throwing read (null) the same as an
    // inactive mode.
    if (Safe(() => view.IsTemporaryHideIsolateActive()) == true)
    {
      lines.Add(Measure(document, "disable in a transaction that is ROLLED BACK", () => InRolledBackTransaction(document, () => view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate))) + $"; active={Safe(() => view.IsTemporaryHideIsolateActive())}");
      // The mode is switched off in a committed transaction only if the rolled-back disable left
      // it active, so the next pair starts from an inactive mode.
      if (Safe(() => view.IsTemporaryHideIsolateActive()) == true)
        lines.Add(Measure(document, "clean up: disable IN a committed transaction", () => LormetraViewTempTool.InTransaction(document, "Lormetra probe cleanup", () => view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate))) + $"; active={Safe(() => view.IsTemporaryHideIsolateActive())}");
    }

    // If Revit demands a transaction, Measure catches the exception and the line reads THREW
    // instead of ok.
    lines.Add(Measure(document, "isolate WITHOUT a transaction", () => view.IsolateElementsTemporary(ids)) + $"; active={Safe(() => view.IsTemporaryHideIsolateActive())}");
    lines.Add(Measure(document, "disable WITHOUT a transaction", () => view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate)) + $"; active={Safe(() => view.IsTemporaryHideIsolateActive())}");

    lines.Add(Measure(document, "isolate IN a transaction", () => LormetraViewTempTool.InTransaction(document, "Lormetra probe isolate", () => view.IsolateElementsTemporary(ids))) + $"; active={Safe(() => view.IsTemporaryHideIsolateActive())}");
    lines.Add(Measure(document, "disable IN a transaction", () => LormetraViewTempTool.InTransaction(document, "Lormetra probe disable", () => view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate)))
      + $"; active={Safe(() => view.IsTemporaryHideIsolateActive())}");
  }

  private static void ProbeTemporaryViewProperties(UIDocument ui, Document document, View view, Element element, List<string> lines)
  {
    // Needs a view template; prefer the active view's own, then any template valid for it.
    var ownTemplate = view.ViewTemplateId;
    bool ownValid = ownTemplate != ElementId.InvalidElementId;
    lines.Add("view template of the view: " + (ownValid ? ownTemplate.ToLong().ToString() : "none"));
    // The first template found is used only when the view has none of its own; FirstOrDefault
    // yields null for no match, which ?? turns into InvalidElementId.
    var templateId = ownValid
        ? ownTemplate
        : new FilteredElementCollector(document).OfClass(typeof(View)).Cast<View>()
            .Where(v => v.IsTemplate && Safe(() => view.IsValidViewTemplate(v.Id)) == true)
            .Select(v => v.Id).FirstOrDefault() ?? ElementId.InvalidElementId;
    if (templateId == ElementId.InvalidElementId)
    {
      lines.Add("no usable view template in the model: the temporary view properties mode cannot be probed here");
      return;
    }
    lines.Add($"template used for the probe: {templateId.ToLong()} ({(ownValid ? "the view's own" : "another one")}); CanEnableTemporaryViewPropertiesMode()={Safe(() => view.CanEnableTemporaryViewPropertiesMode())}");

    // Snapshots taken before the mode starts; the section box reading stays null for views that
    // are not 3D.
    var detailBefore = Safe(() => view.DetailLevel.ToString());
    var overrideBefore = Safe(() => view.GetElementOverrides(element.Id).ProjectionLineColor.IsValid);
    var sectionBoxBefore = view is View3D v3 ? Safe(() => v3.IsSectionBoxActive) : null;
    lines.Add($"before: detail level={detailBefore}, override colour set={overrideBefore}, section box active={sectionBoxBefore?.ToString() ?? "n/a (not 3D)"}");

    lines.Add(Measure(document, $"enable temporary view properties", () => LormetraViewTempTool.InTransaction(document, "Lormetra probe enable", () => view.EnableTemporaryViewPropertiesMode(templateId)))
      + $"; in mode={Safe(() => view.IsInTemporaryViewMode(TemporaryViewMode.TemporaryViewProperties))}; detail level now={Safe(() => view.DetailLevel.ToString())}");
    // The mode is checked again after the enable step, because a throw inside Measure does not
    // stop execution.
    if (Safe(() => view.IsInTemporaryViewMode(TemporaryViewMode.TemporaryViewProperties)) != true)
    {
      lines.Add("the mode did not start: nothing more to probe");
      return;
    }

    // Fine becomes Coarse and every other level becomes Fine, so the detail level always differs
    // from its starting value.
    lines.Add(Measure(document, "set a detail level inside the mode", () => LormetraViewTempTool.InTransaction(document, "Lormetra probe detail", () => view.DetailLevel = view.DetailLevel == ViewDetailLevel.Fine ? ViewDetailLevel.Coarse : ViewDetailLevel.Fine)) + $"; detail level now={Safe(() => view.DetailLevel.ToString())}");

    // The test sets a red projection line colour; IsValid on the read-back colour tells whether
    // any override colour is present.
    lines.Add(Measure(document, "set an element colour override inside the mode", () => LormetraViewTempTool.InTransaction(document, "Lormetra probe override", () => view.SetElementOverrides(element.Id, new OverrideGraphicSettings().SetProjectionLineColor(new Color(255, 0, 0)))))
      + $"; colour set now={Safe(() => view.GetElementOverrides(element.Id).ProjectionLineColor.IsValid)}");

    if (view is View3D view3d)
    {
      lines.Add(Measure(document, "toggle the section box inside the mode", () => LormetraViewTempTool.InTransaction(document, "Lormetra probe section box", () => view3d.IsSectionBoxActive = !view3d.IsSectionBoxActive)) + $"; section box active now={Safe(() => view3d.IsSectionBoxActive)}");
    }

    lines.Add(Measure(document, "disable temporary view properties", () => LormetraViewTempTool.InTransaction(document, "Lormetra probe disable properties", () => view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryViewProperties))) + $"; in mode={Safe(() => view.IsInTemporaryViewMode(TemporaryViewMode.TemporaryViewProperties))}");

    // Read after the mode is disabled, so a difference from the before-values means Revit kept the
    // change in the view.
    var detailAfter = Safe(() => view.DetailLevel.ToString());
    var overrideAfter = Safe(() => view.GetElementOverrides(element.Id).ProjectionLineColor.IsValid);
    var sectionBoxAfter = view is View3D v3b ? Safe(() => v3b.IsSectionBoxActive) : null;
    // For a view that is not 3D the section box verdict is skipped and reads n/a.
    lines.Add($"after:  detail level={detailAfter} ({Verdict(detailBefore, detailAfter)}), override colour set={overrideAfter} ({Verdict(overrideBefore, overrideAfter)}), "
      + $"section box active={sectionBoxAfter?.ToString() ?? "n/a"} ({(view is View3D ? Verdict(sectionBoxBefore, sectionBoxAfter) : "n/a")})");
  }

  /// <summary>Runs the action in a transaction that is always rolled back, so any change it makes is undone.</summary>
  private static void InRolledBackTransaction(Document document, Action action)
  {
    // The transaction is rolled back in a finally block, so it is undone whether the action
    // succeeds or throws.
    using var transaction = new Transaction(document, "Lormetra probe (rolled back)");
    transaction.Start();
    try { action(); }
    finally { transaction.RollBack(); }
  }

  /// <summary>
  /// Equals compares boxed values, so for example "Fine" before and "Coarse" after gives NOT
  /// restored, while two equal strings give RESTORED.
  /// </summary>
  private static string Verdict<T>(T before, T after) => Equals(before, after) ? "RESTORED by Revit" : "NOT restored: stays in the view";

  /// <summary>Runs the action and reports whether it threw and what it changed in the document.</summary>
  private static string Measure(Document document, string label, Action action)
  {
    // IsModified is read before the watch is created, and the watch is disposed when the method
    // returns.
    var modifiedBefore = document.IsModified;
    using var watch = new ModelWatch(document);
    string outcome;
    try { action(); outcome = "ok"; }
    catch (Exception exception) when (exception is not OutOfMemoryException) { outcome = "THREW " + exception.GetType().Name + ": " + exception.Message.Replace('\n', ' '); }
    var result = watch.Result();
    // The id list is appended only when the watch returned a non-empty list.
    var changed = result.ChangedElementIds is { Count: > 0 } c ? " [" + string.Join(", ", c) + "]" : string.Empty;
    return $"{label}: {outcome}; changed elements={result.ChangedElements}{changed}; IsModified {modifiedBefore}->{document.IsModified}";
  }

  /// <summary>
  /// The struct overload returns T? and the string overload covers string, which cannot satisfy the
  /// struct constraint; both let OutOfMemoryException pass through.
  /// </summary>
  private static T? Safe<T>(Func<T> read) where T : struct { try { return read(); } catch (Exception exception) when (exception is not OutOfMemoryException) { return null; } }
  private static string? Safe(Func<string> read) { try { return read(); } catch (Exception exception) when (exception is not OutOfMemoryException) { return null; } }

  /// <summary>
  /// The same lines serve as the readable text, joined by newlines, and as the structured report.
  /// </summary>
  private static ToolCallResult Done(IReadOnlyList<string> lines)
      => ToolCallResult.Structured(string.Join("\n", lines), new ViewProbeReport(lines));
}
