// Stand-in for the Nice3point Revit extensions (not served by the registry): the element helpers
// this project's add-ins call.
using Autodesk.Revit.DB;

namespace Nice3point.Revit.Extensions;

public static class ElementIdExtensions
{
    /// <summary>The element the id names in the document, cast to T.</summary>
    public static T ToElement<T>(this ElementId id, Document document) where T : Element => (T)document.GetElement(id)!;
}
