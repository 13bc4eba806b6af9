using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;

namespace HiddenReasons;

/// <summary>
/// One hiding rule: explains why an element is not shown in a view, or returns null when the rule
/// does not apply. The host registers every rule under this contract, in the order they run.
/// </summary>
public interface HiddenReasonCheck
{
    HiddenReasonResult? Evaluate(Element element, View view, bool useRussian);
}
