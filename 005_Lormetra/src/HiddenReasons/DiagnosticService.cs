/*
 * Contract for producing visibility diagnoses of Revit elements in views, for one element-view
 * pair or for batches of ids.
 */
using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;
using System.Collections.Generic;

namespace HiddenReasons;

public interface DiagnosticService
{
    VisibilityDiagnosis Diagnose(
        Document document,
        ElementId elementId,
        ElementId viewId,
        bool useRussian);

    /// <summary>
    /// The batch form returns its diagnoses as a read-only list.
    /// </summary>
    IReadOnlyList<VisibilityDiagnosis> DiagnoseAll(
        Document document,
        IEnumerable<ElementId> elementIds,
        IEnumerable<ElementId> viewIds,
        bool useRussian);

    bool IsViewTypeSupported(ViewType viewType);
}
