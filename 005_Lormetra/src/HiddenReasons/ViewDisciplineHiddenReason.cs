/*
 * Examines walls shown in views whose discipline is Structural and reports a result for walls it
 * judges non-structural. Non-walls end with no result, as do views of other disciplines and views
 * whose discipline cannot be read.
 */
using Autodesk.Revit.DB;

using Lormetra.WhyHidden.Models;

namespace HiddenReasons;

public sealed class ViewDisciplineHiddenReason : HiddenReasonCheck
{
    public HiddenReasonResult? Evaluate(Element element, View view, bool isRussian)
    {
        if (element is not Wall wall) return null;

        ViewDiscipline disc;
        // Reading Discipline is wrapped in try/catch; any exception ends the check with no result.
        try { disc = view.Discipline; }
        catch { return null; }
        if (disc != ViewDiscipline.Structural) return null;

        if (IsStructural(wall)) return null;

        return HiddenReasonResult.Create(
            HiddenReason.ViewDiscipline,
            "Архитектурный вид приглушает несущие стены",
            "Architectural view dims structural walls",
            "Стена несущая, но в архитектурном виде несущие элементы отображаются приглушённо.",
            "The wall is structural, but the Architectural view dims structural elements.",
            isRussian,
            null,
            null,
            "В Свойствах изменить вид на «Конструктивный» или «Все дисциплины» (Properties → View Discipline).",
            "Detail level / Visibility");
    }

    /// <summary>
    /// The structural flag parameter decides when it has a value, with 1 meaning structural.
    /// Otherwise StructuralUsage decides, and anything but NonBearing counts as structural. If both
    /// reads fail, the wall is taken as structural, which suppresses the result.
    /// </summary>
    private static bool IsStructural(Wall wall)
    {
        try
        {
            var param = wall.get_Parameter(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT);
            if (param is not null && param.HasValue) return param.AsInteger() == 1;
        }
        catch { }

        try { return wall.StructuralUsage != Autodesk.Revit.DB.Structure.StructuralWallUsage.NonBearing; }
        catch { return true; }
    }
}
