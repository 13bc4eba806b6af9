/*
 * Static helpers over Revit ElementId: read the integer value as a long, compare an id with
 * InvalidElementId, and build an id from the constant -3.
 */
using Autodesk.Revit.DB;

namespace HiddenReasons;

public static class ElementIdExtensions
{
    /// <summary>
    /// Numeric id for the element.
    /// </summary>
    public static long ToLong(ElementId id)
    {
        return id.IntegerValue;
    }

    public static bool IsValid(ElementId id)
    {
        return id != ElementId.InvalidElementId;
    }

    public static ElementId InvisibleLinesId()
    {
        return new ElementId(-3);
    }
}
