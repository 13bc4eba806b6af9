using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;
using Strings;

namespace HiddenReasons;

/// <summary>
/// The element was created in another view and lives there (hosted annotation,
/// view-specific detail component, etc.). The current view cannot display it
/// at all.
/// </summary>
public sealed class ViewSpecificReasonProvider : HiddenReasonCheck
{
    public HiddenReasonResult? Evaluate(Element element, View view, bool useRussian)
    {
        // Model elements and elements owned by this view are never reported by this rule.
        if (!element.ViewSpecific) return null;
        if (element.OwnerViewId == view.Id) return null;

        var ownerView = element.Document.GetElement(element.OwnerViewId) as View;
        // The raw id is shown when the owner view cannot be resolved.
        var ownerName = ownerView?.Name ?? element.OwnerViewId.ToString();

        return HiddenReasonResult.Create(
            HiddenReason.ViewSpecificElement,
            titleRu:        StringTable.StringResource201(),
            titleEn:        StringTable.StringResource202(),
            descriptionRu:  StringTable.StringResource203() + ownerName + StringTable.StringResource204(),
            descriptionEn:  StringTable.StringResource205() + ownerName + StringTable.StringResource206(),
            useRussian:     useRussian,
            detailRu:       ownerName,
            detailEn:       ownerName);
    }
}
