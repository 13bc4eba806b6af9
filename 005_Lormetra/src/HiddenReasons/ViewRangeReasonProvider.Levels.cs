using Autodesk.Revit.DB;

namespace HiddenReasons;

/// <summary>
/// The level-relative half of the view range rule: the level a door or window stands on, and its
/// own span above that level.
/// </summary>
public sealed partial class ViewRangeReasonProvider
{
    private static Level? GetElementLevel(Element element) =>
        element.Document.GetElement(element.LevelId) as Level;

    /// <summary>
    /// relLo is the sill height above the level; relHi the element's height (from the instance or
    /// else its type), null when neither holds one. False when there is no sill height.
    /// </summary>
    private static bool TryGetElementRelativeExtents(Element element, out double relLo, out double? relHi)
    {
        var sill = GetDouble(element, BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM);
        relLo = sill ?? 0;
        relHi = GetDouble(element, BuiltInParameter.FAMILY_HEIGHT_PARAM);
        if (relHi is null && element.Document.GetElement(element.GetTypeId()) is { } type)
            relHi = GetDouble(type, BuiltInParameter.FAMILY_HEIGHT_PARAM);
        return sill.HasValue;
    }
}
