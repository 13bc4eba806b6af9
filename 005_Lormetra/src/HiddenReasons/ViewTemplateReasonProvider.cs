using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;
using Strings;

namespace HiddenReasons;

/// <summary>
/// Warns when the current view has a View Template assigned. View templates
/// override VG parameters, so user-level changes to Element Visibility
/// may not stick until the template is detached.
/// </summary>
public sealed class ViewTemplateReasonProvider : HiddenReasonCheck
{
    public HiddenReasonResult? Evaluate(Element element, View view, bool useRussian)
    {
        // Reports the template whenever one is assigned, whatever the element.
        if (view.ViewTemplateId == ElementId.InvalidElementId) return null;

        // An unresolved template produces an empty name in the text.
        var templateName = (view.Document.GetElement(view.ViewTemplateId) as View)?.Name ?? string.Empty;

        return HiddenReasonResult.Create(
            HiddenReason.ViewTemplate,
            titleRu:        StringTable.StringResource207(),
            titleEn:        StringTable.StringResource208(),
            descriptionRu:  StringTable.StringResource209() + templateName + StringTable.StringResource210(),
            descriptionEn:  StringTable.StringResource211() + templateName + StringTable.StringResource212(),
            useRussian:     useRussian,
            detailRu:       templateName,
            detailEn:       templateName);
    }
}
