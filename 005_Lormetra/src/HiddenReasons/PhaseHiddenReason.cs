/*
 * Explains why phasing keeps an element out of a view. It reads the view's phase and asks the
 * element for its status in that phase. It reports a wrong-phase result when the element is
 * created after that phase or demolished before it. For the statuses the switch does not return
 * on, it resolves the view's phase filter and reports only when that filter maps the status to
 * DontShow. Each early null means this check has nothing to say about the element.
 */
using Autodesk.Revit.DB;

using Lormetra.WhyHidden.Models;

namespace HiddenReasons;

public sealed class PhaseHiddenReason : HiddenReasonCheck
{
    public HiddenReasonResult? Evaluate(Element element, View view, bool isRussian)
    {
        var doc = element.Document;

        // A missing parameter (null) and an unset one (InvalidElementId) both end the check. The
        // id must also resolve to a Phase, because every message uses that phase's name.
        var viewPhaseId = view.get_Parameter(BuiltInParameter.VIEW_PHASE)?.AsElementId();
        if (viewPhaseId is null || viewPhaseId == ElementId.InvalidElementId) return null;
        if (doc.GetElement(viewPhaseId) is not Phase viewPhase) return null;

        // Elements that carry no phases cannot be hidden by phasing, so GetPhaseStatus is only
        // asked about phased elements.
        if (!element.HasPhases()) return null;

        var status = element.GetPhaseStatus(viewPhaseId);
        switch (status)
        {
            // Future means the element is created in a later phase than the view's. The created
            // phase name goes into both messages and the detail.
            case ElementOnPhaseStatus.Future:
                {
                    var created = PhaseName(doc, element, BuiltInParameter.PHASE_CREATED);
                    return HiddenReasonResult.Create(
                        HiddenReason.Phase,
                        "Неверная фаза",
                        "Wrong phase",
                        $"Элемент принадлежит фазе «{created}» и должен быть показан в виде фазы «{viewPhase.Name}» через Новый или Существующий+Новый.",
                        $"Element belongs to phase «{created}» and should be shown in «{viewPhase.Name}» via New or Existing & New presentation.",
                        isRussian,
                        detail: created);
                }
            // None ends the check with no result rather than falling through to the phase filter
            // test.
            case ElementOnPhaseStatus.None:
                return null;
            // Past means the element was demolished in an earlier phase than the view's. It is
            // reported the same way, using the demolished phase name.
            case ElementOnPhaseStatus.Past:
                {
                    var demolished = PhaseName(doc, element, BuiltInParameter.PHASE_DEMOLISHED);
                    return HiddenReasonResult.Create(
                        HiddenReason.Phase,
                        "Неверная фаза",
                        "Wrong phase",
                        $"Элемент был снесён в фазе «{demolished}» и должен быть показан в виде фазы «{viewPhase.Name}» через Снесённый или Существующий+Снос.",
                        $"Element was demolished in phase «{demolished}» and should be shown in «{viewPhase.Name}» via Demolished or Existing & Demol presentation.",
                        isRussian,
                        detail: demolished);
                }
        }

        // Only statuses the switch leaves unhandled reach this point. The filter is resolved like
        // the phase: a missing id, an unset id or a non-PhaseFilter element ends the check.
        var filterParam = view.get_Parameter(BuiltInParameter.VIEW_PHASE_FILTER);
        var filterId = filterParam?.AsElementId();
        if (filterId is null || filterId == ElementId.InvalidElementId) return null;
        if (doc.GetElement(filterId) is not PhaseFilter filter) return null;

        PhaseStatusPresentation presentation;
        // If GetPhaseStatusPresentation throws for this status, the check returns no result
        // instead of propagating the exception.
        try { presentation = filter.GetPhaseStatusPresentation(status); }
        catch { return null; }

        // Only DontShow counts as hiding; any other presentation leaves the element to the other
        // checks.
        if (presentation != PhaseStatusPresentation.DontShow) return null;

        var (labelEn, labelRu) = StatusLabels(status);
        return HiddenReasonResult.Create(
            HiddenReason.Phase,
            "Фильтр фаз",
            "Phase filter",
            $"«{viewPhase.Name}» имеет статус {labelRu} в виде «{filter.Name}», который скрыт.",
            $"«{viewPhase.Name}» has {labelEn} in view «{filter.Name}», which is set to Hidden.",
            isRussian,
            null,
            null,
            $"{filter.Name} → {labelRu}",
            $"{filter.Name} → {labelEn}");
    }

    /// <summary>
    /// Falls back to the literal "Phase" when the parameter is absent, unset or points to an
    /// element that no longer resolves, so the messages always contain some name.
    /// </summary>
    private static string PhaseName(Document doc, Element element, BuiltInParameter bip)
    {
        var id = element.get_Parameter(bip)?.AsElementId();
        if (id is null || id == ElementId.InvalidElementId) return "Phase";
        return doc.GetElement(id)?.Name ?? "Phase";
    }

    /// <summary>
    /// Gives English and Russian labels for the four named statuses. Any other value is printed by
    /// its enum name in both languages; for example, Future yields "Future" twice.
    /// </summary>
    private static (string En, string Ru) StatusLabels(ElementOnPhaseStatus status) => status switch
    {
        ElementOnPhaseStatus.Existing => ("Existing status", "Статус «Существующий»"),
        ElementOnPhaseStatus.Demolished => ("Demolished status", "Статус «Снесённый»"),
        ElementOnPhaseStatus.New => ("New status", "Статус «Новый»"),
        ElementOnPhaseStatus.Temporary => ("Temporary status", "Статус «Временный»"),
        _ => (status.ToString(), status.ToString()),
    };
}
