/*
 * Reports that a placed Revit link instance is hidden by its "Revit Links" category, naming the
 * link after its type. Non-link elements end with no result, as do links hidden directly or
 * through their category.
 */
using Autodesk.Revit.DB;

using Lormetra.WhyHidden.Models;

namespace HiddenReasons;

public sealed class RevitLinkHiddenReason : HiddenReasonCheck
{
    public HiddenReasonResult? Evaluate(Element element, View view, bool isRussian)
    {
        if (element is not RevitLinkInstance instance) return null;
        if (element.IsHidden(view)) return null;
        if (element.Category is { } cat && view.GetCategoryHidden(cat.Id)) return null;

        var name = LinkName(instance);
        return HiddenReasonResult.Create(
            HiddenReason.RevitLink,
            "Категория Revit-связи",
            "Revit link category",
            $"Категория «Revit Links» связи Revit «{name}» скрыта в этом виде.",
            $"Revit link «{name}» category «Revit Links» is hidden in this view.",
            isRussian,
            detail: name);
    }

    /// <summary>
    /// Prefers the link type's name. If the type lookup throws or gives an empty name, it falls
    /// back to the instance name, then to the instance id.
    /// </summary>
    private static string LinkName(RevitLinkInstance instance)
    {
        try
        {
            if (instance.Document.GetElement(instance.GetTypeId()) is RevitLinkType lt
                && !string.IsNullOrEmpty(lt.Name))
            {
                return lt.Name;
            }
        }
        catch { }
        return instance.Name.Length > 0 ? instance.Name : instance.Id.ToString();
    }
}
