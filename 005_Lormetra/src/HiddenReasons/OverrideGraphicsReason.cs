/*
 * Reports an element whose per-view graphic overrides set its projection or cut line pattern to
 * the invisible-lines pattern id. Evaluate reads the element's overrides in the view and compares
 * both pattern ids against that one id. It then builds Russian and English wording that names
 * which line kinds are affected. The result carries a ResetOverrideGraphics fix payload that holds
 * the overrides that were read. If reading the overrides throws, the check returns null.
 */
using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;

namespace HiddenReasons;

/// <summary>
/// Диагностика невидимых линий: Override Graphics вида меняет projection/cut linetype на Invisible Lines.
/// </summary>
public sealed class OverrideGraphicsReason : HiddenReasonCheck
{
    /// <summary>
    /// Проверяет projection/cut linetype overrides элемента в активном виде.
    /// </summary>
    /// <param name="element">Проверяемый элемент.</param>
    /// <param name="view">Активный вид.</param>
    /// <param name="isRussian">Русская локализация отчета.</param>
    /// <returns>Результат правила или <see langword="null"/>.</returns>
    public HiddenReasonResult? Evaluate(Element element, View view, bool isRussian)
    {
        // The id is fetched once and compared with both the projection and the cut pattern ids
        // below.
        var invisibleLinesId = ElementIdExtensions.InvisibleLinesId();
        OverrideGraphicSettings overrides;
        try
        {
            overrides = view.GetElementOverrides(element.Id);
        }
        catch
        {
            // A failure while reading overrides is treated as no reason found rather than passed
            // to the caller.
            return null;
        }

        bool projectionInvisible = overrides.ProjectionLinePatternId == invisibleLinesId;
        bool cutInvisible = overrides.CutLinePatternId == invisibleLinesId;
        // Only an exact id match counts, so any other line pattern returns null.
        if (!projectionInvisible && !cutInvisible)
            return null;

        // If only projection matches, the wording is "проекций" and "projection"; if both match,
        // it is "проекции и разрезы" and "projection and cut".
        string linesRu = projectionInvisible && cutInvisible
            ? "проекции и разрезы"
            : projectionInvisible ? "проекций" : "разрезов";
        string linesEn = projectionInvisible && cutInvisible
            ? "projection and cut"
            : projectionInvisible ? "projection" : "cut";
        string explanationRu = "Override Graphics вида меняет тип линий " + linesRu +
            " на Invisible lines. Откройте Override Graphics вида и сбросьте чертежное отображение элемента; модель не меняется.";
        string explanationEn = "The view's Override Graphics changes " + linesEn +
            " linetype to Invisible lines. Open the view's Override Graphics and clear the element's projection/cut line appearance; the model is unchanged.";

        // OriginalOverrides stores the settings read above in the payload, and the line wording is
        // also passed as the last two arguments.
        return HiddenReasonResult.Create(
            HiddenReason.OverrideGraphics,
            "Override Graphics делает линии невидимыми",
            "Override Graphics makes lines invisible",
            explanationRu,
            explanationEn,
            isRussian,
            null,
            new FixPayload
            {
                Kind = FixKind.ResetOverrideGraphics,
                OriginalOverrides = overrides,
                FixButtonLabelRu = "Сбросить Override Graphics",
                FixButtonLabelEn = "Reset Override Graphics",
                FixButtonLabel = isRussian ? "Сбросить Override Graphics" : "Reset Override Graphics",
            },
            linesRu,
            linesEn);
    }
}
