/*
 * Contract that applies a FixPayload to an element in a given Revit view and reports a
 * VisibilityFixResult.
 */
using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;

namespace HiddenReasons;

public interface FixService
{
    VisibilityFixResult Apply(
        Document document,
        ElementId elementId,
        ElementId viewId,
        FixPayload fixPayload,
        bool useRussian);
}
