using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;
using Strings;

namespace HiddenReasons;

/// <summary>
/// Диагностика Detail Level: элемент имеет геометрию только на более подробном уровне детализации.
/// </summary>
public sealed class DetailLevelReason : HiddenReasonCheck
{
    /// <summary>
    /// Проверяет наличие геометрии элемента на более подробном уровне детализации.
    /// </summary>
    /// <param name="element">Проверяемый элемент.</param>
    /// <param name="view">Активный вид.</param>
    /// <param name="isRussian">Русская локализация отчета.</param>
    /// <returns>Результат правила или <see langword="null"/>.</returns>
    public HiddenReasonResult? Evaluate(Element element, View view, bool isRussian)
    {
        // At Fine there is no higher detail level to reveal geometry, so nothing is reported.
        if (view.DetailLevel == ViewDetailLevel.Fine)
            return null;

        if (element is not FamilyInstance)
            return null;

        // The report needs all three: nothing in the view, nothing at the current level alone, yet
        // geometry at Fine.
        if (HasCurrentOrLessDetailedGeometry(element.get_Geometry(new Options { View = view })))
            return null;

        if (HasCurrentOrLessDetailedGeometry(element.get_Geometry(new Options { DetailLevel = view.DetailLevel })))
            return null;

        if (!HasCurrentOrLessDetailedGeometry(element.get_Geometry(new Options { DetailLevel = ViewDetailLevel.Fine })))
            return null;

        // Only Coarse and Medium reach here, so anything not Coarse is named Medium.
        bool isCoarse = view.DetailLevel == ViewDetailLevel.Coarse;
        string currentRu = isCoarse ? "Грубый" : "Средний";
        string currentEn = isCoarse ? "Coarse" : "Medium";

        return HiddenReasonResult.Create(
            HiddenReason.DetailLevel,
            "Геометрия начинается с более высокого уровня",
            "Geometry begins at a higher detail level",
            StringTable.StringResource100() + currentRu + StringTable.StringResource101(),
            StringTable.StringResource102() + currentEn + StringTable.StringResource103(),
            isRussian,
            null,
            null,
            currentRu,
            currentEn);
    }

    /// <summary>
    /// Рекурсивно проверяет, что Revit вернул непустую видимую геометрию для текущего или меньшего уровня детализации.
    /// </summary>
    /// <param name="geometry">Геометрия, рассчитанная Revit API.</param>
    private static bool HasCurrentOrLessDetailedGeometry(GeometryElement? geometry)
    {
        if (geometry is null)
            return false;

        foreach (var item in geometry)
        {
            switch (item)
            {
                // Nested family geometry is searched recursively; an empty solid or mesh does not
                // count as geometry.
                case GeometryInstance instance when HasCurrentOrLessDetailedGeometry(instance.GetInstanceGeometry()):
                    return true;
                case Solid solid when solid.Faces.Size > 0 || solid.Edges.Size > 0:
                    return true;
                case Mesh mesh when mesh.NumTriangles > 0:
                    return true;
                // Any curve or polyline counts at once, without checking its length.
                case Curve _:
                case PolyLine _:
                    return true;
            }
        }

        return false;
    }
}
