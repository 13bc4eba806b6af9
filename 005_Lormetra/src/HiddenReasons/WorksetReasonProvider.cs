/*
 * Reports a Workset result when, in a workshared document, the element's workset keeps it out of
 * the view, and returns null otherwise. A workset hidden in the view itself is reported under one
 * title. A workset left on the global setting is reported under another title, and only when it is
 * not visible by default. Both reports share a description prefix and differ in the suffix.
 */
using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;
using Strings;

namespace HiddenReasons;

/// <summary>
/// Worksets only matter when the document is workshared. In a non-workshared
/// document this rule is a no-op.
/// </summary>
public sealed class WorksetReasonProvider : HiddenReasonCheck
{
    public HiddenReasonResult? Evaluate(Element element, View view, bool useRussian)
    {
        var doc = element.Document;
        if (!doc.IsWorkshared) return null;

        var worksetId = element.WorksetId;
        // Elements with no workset cannot be hidden by one.
        if (worksetId == WorksetId.InvalidWorksetId) return null;

        var visibility = view.GetWorksetVisibility(worksetId);

        if (visibility == WorksetVisibility.Hidden)
        {
            var name = GetWorksetName(doc, worksetId);
            return HiddenReasonResult.Create(
                HiddenReason.Workset,
                titleRu:        StringTable.StringResource213(),
                titleEn:        StringTable.StringResource214(),
                descriptionRu:  StringTable.StringResource215() + name + StringTable.StringResource216(),
                descriptionEn:  StringTable.StringResource217() + name + StringTable.StringResource218(),
                useRussian:     useRussian,
                detail:         name);
        }
        // Only this branch reads the workset's default visibility; an explicit Visible setting
        // returns null whatever the default.
        if (visibility == WorksetVisibility.UseGlobalSetting)
        {
            var workset = doc.GetWorksetTable().GetWorkset(worksetId);
            if (!workset.IsVisibleByDefault)
            {
                var name = workset.Name;
                return HiddenReasonResult.Create(
                    HiddenReason.Workset,
                    titleRu:        StringTable.StringResource219(),
                    titleEn:        StringTable.StringResource220(),
                    descriptionRu:  StringTable.StringResource215() + name + StringTable.StringResource221(),
                    descriptionEn:  StringTable.StringResource217() + name + StringTable.StringResource222(),
                    useRussian:     useRussian,
                    detail:         name);
            }
        }
        return null;
    }

    /// <summary>
    /// Falls back to the id's text when the workset lookup throws.
    /// </summary>
    private static string GetWorksetName(Document doc, WorksetId worksetId)
    {
        try
        {
            return doc.GetWorksetTable().GetWorkset(worksetId).Name;
        }
        catch
        {
            return worksetId.ToString();
        }
    }
}
