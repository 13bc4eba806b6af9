/*
 * Resolves a HiddenReasonResult for an element in a view, given a recursionGuard flag.
 */
using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;

namespace HiddenReasons;

public interface IServiceContract
{
    HiddenReasonResult Resolve(
        Element element,
        View viewContext,
        bool recursionGuard);
}
