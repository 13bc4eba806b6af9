/*
 * HiddenReasonAnalyzer runs a set of checks on an element and a view. It keeps every non-null
 * result and logs any check that throws. VisibilityDiagnoser validates the view, rejects
 * unsupported view types and then resolves the element. A view-scoped collector decides whether
 * the element is in the view. If it is, only the graphic checks run and the element is reported
 * Visible or Camouflaged. Otherwise all checks run, and the element is Hidden unless view-template
 * reasons are the only ones found. DiagnoseAll pairs every element with every view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;
using Nice3point.Revit.Extensions;
using Serilog;
using Strings;

namespace HiddenReasons;

/// <summary>
/// Results come back in the order of the checker list given to the constructor.
/// </summary>
public sealed class HiddenReasonAnalyzer
{
    private readonly IReadOnlyList<HiddenReasonCheck> _checkers;
    private readonly Serilog.ILogger _logger;

    public HiddenReasonAnalyzer(IEnumerable<HiddenReasonCheck> checkers, Serilog.ILogger logger)
    {
        // The checkers are copied into a list once, so a lazy sequence is enumerated only here.
        _checkers = checkers.ToList();
        _logger = logger;
    }

    public IReadOnlyList<Lormetra.WhyHidden.Models.HiddenReasonResult> Analyze(Autodesk.Revit.DB.Element element, Autodesk.Revit.DB.View view, bool useRussian)
    {
        return AnalyzeWith(_checkers, element, view, useRussian);
    }

    /// <summary>
    /// Runs only the override-graphics, view-filter and detail-level checks.
    /// </summary>
    public IReadOnlyList<Lormetra.WhyHidden.Models.HiddenReasonResult> AnalyzeFiltered(Autodesk.Revit.DB.Element element, Autodesk.Revit.DB.View view, bool useRussian)
    {
        // The match is by runtime type, so subclasses of these three checks are also included.
        return AnalyzeWith(
            _checkers.Where(c => c is OverrideGraphicsReason or ViewFilterHiddenReason or DetailLevelReason).ToList(),
            element, view, useRussian);
    }

    private IReadOnlyList<Lormetra.WhyHidden.Models.HiddenReasonResult> AnalyzeWith(
        IEnumerable<HiddenReasonCheck> checkers, Autodesk.Revit.DB.Element element, Autodesk.Revit.DB.View view, bool useRussian)
    {
        var results = new List<Lormetra.WhyHidden.Models.HiddenReasonResult>();

        foreach (HiddenReasonCheck checker in checkers)
        {
            // A throwing check is logged with its type name, the element id and the view name, and
            // it adds no result; the remaining checks still run.
            try
            {
                Lormetra.WhyHidden.Models.HiddenReasonResult? result = checker.Evaluate(element, view, useRussian);
                // A null result means the check found no reason.
                if (result != null) results.Add(result);
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, StringTable.StringResource28(), checker.GetType().Name, element.Id, view.Name);
            }
        }

        return results;
    }
}

public sealed class VisibilityDiagnoser : DiagnosticService
{
    private readonly HiddenReasonAnalyzer _analyzer;

    /// <summary>
    /// Views of these types are refused before the element is looked up.
    /// </summary>
    private static readonly HashSet<ViewType> UnsupportedViewTypes =
    [
        ViewType.Schedule,
        ViewType.ColumnSchedule,
        ViewType.PanelSchedule,
        ViewType.DrawingSheet,
        ViewType.Report,
        ViewType.Undefined
    ];

    public VisibilityDiagnoser(HiddenReasonAnalyzer analyzer)
    {
        _analyzer = analyzer;
    }

    public bool IsViewTypeSupported(Autodesk.Revit.DB.ViewType viewType)
    {
        return !UnsupportedViewTypes.Contains(viewType);
    }

    /// <summary>
    /// Diagnoses why an element is not visible in a view.
    /// </summary>
    public Lormetra.WhyHidden.Models.VisibilityDiagnosis Diagnose(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.ElementId elementId,
        Autodesk.Revit.DB.ElementId viewId, bool useRussian)
    {
        // An invalid view id gets the same ViewNotFound status as an id that resolves to no view.
        if (!ElementIdExtensions.IsValid(viewId))
        {
            return new Lormetra.WhyHidden.Models.VisibilityDiagnosis(elementId, viewId, Lormetra.WhyHidden.Models.DiagnosisStatus.ViewNotFound, null);
        }

        Autodesk.Revit.DB.View? view = document.GetElement(viewId) as Autodesk.Revit.DB.View;
        if (view == null)
        {
            return new Lormetra.WhyHidden.Models.VisibilityDiagnosis(elementId, viewId, Lormetra.WhyHidden.Models.DiagnosisStatus.ViewNotFound, null);
        }

        // Because the view is checked first, a missing element in an unsupported view reports
        // UnsupportedView.
        if (!IsViewTypeSupported(view.ViewType))
        {
            return new Lormetra.WhyHidden.Models.VisibilityDiagnosis(elementId, viewId, Lormetra.WhyHidden.Models.DiagnosisStatus.UnsupportedView, null);
        }

        Autodesk.Revit.DB.Element? element = ElementIdExtensions.IsValid(elementId) ? document.GetElement(elementId) : null;
        if (element == null)
        {
            return new Lormetra.WhyHidden.Models.VisibilityDiagnosis(elementId, viewId, Lormetra.WhyHidden.Models.DiagnosisStatus.ElementNotFound, null);
        }

        // The element is in this view's element set: only graphic reasons
        // (overrides, filters, detail level) can still hide it.
        bool isInView = false;
        try
        {
            // The collector is scoped to the view and filtered to this one id, so Any reports
            // whether the view's element set contains it.
            isInView = new FilteredElementCollector(document, view.Id)
                .WherePasses(new ElementIdSetFilter(new List<ElementId> { elementId }))
                .Any();
        }
        catch
        {
            // A failed collection leaves the element treated as not in the view.
        }

        if (isInView)
        {
            IReadOnlyList<Lormetra.WhyHidden.Models.HiddenReasonResult> graphicResults = _analyzer.AnalyzeFiltered(element, view, useRussian);
            // With no graphic reason found, the element counts as plainly visible.
            if (graphicResults.Count <= 0)
            {
                return new Lormetra.WhyHidden.Models.VisibilityDiagnosis(elementId, viewId, Lormetra.WhyHidden.Models.DiagnosisStatus.Visible, null);
            }

            // Camouflaged means the element is in the view but overrides, filters or detail level
            // hide it.
            return new Lormetra.WhyHidden.Models.VisibilityDiagnosis(elementId, viewId, Lormetra.WhyHidden.Models.DiagnosisStatus.Camouflaged, graphicResults);
        }

        // An element outside the view's set goes through every check.
        IReadOnlyList<Lormetra.WhyHidden.Models.HiddenReasonResult> results = _analyzer.Analyze(element, view, useRussian);

        // View-template reasons alone do not count as hiding. For example, [ViewTemplate] gives
        // Visible with that list attached, while [ViewTemplate, any other] gives Hidden.
        Lormetra.WhyHidden.Models.DiagnosisStatus status = results.Any(r => r.Reason != Lormetra.WhyHidden.Models.HiddenReason.ViewTemplate)
            ? Lormetra.WhyHidden.Models.DiagnosisStatus.Hidden
            : Lormetra.WhyHidden.Models.DiagnosisStatus.Visible;

        return new Lormetra.WhyHidden.Models.VisibilityDiagnosis(elementId, viewId, status, results);
    }

    public IReadOnlyList<Lormetra.WhyHidden.Models.VisibilityDiagnosis> DiagnoseAll(Autodesk.Revit.DB.Document document,
        IEnumerable<Autodesk.Revit.DB.ElementId> elementIds, IEnumerable<Autodesk.Revit.DB.ElementId> viewIds, bool useRussian)
    {
        // The view ids are materialised so they can be enumerated again for each element.
        var viewIdList = viewIds.ToList();
        var diagnoses = new List<Lormetra.WhyHidden.Models.VisibilityDiagnosis>();

        foreach (Autodesk.Revit.DB.ElementId elementId in elementIds)
        {
            foreach (Autodesk.Revit.DB.ElementId viewId in viewIdList)
            {
                // Results are ordered element-first: 2 elements and 3 views give 6 diagnoses, and
                // the first three belong to the first element.
                diagnoses.Add(Diagnose(document, elementId, viewId, useRussian));
            }
        }

        return diagnoses;
    }
}
