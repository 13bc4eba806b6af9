using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;
using Strings;

namespace HiddenReasons;

/// <summary>
/// Прямое скрытие элемента в активном виде через Hide in View. Эта причина обратима,
/// поэтому она имеет кнопку возврата.
/// </summary>
public sealed class DirectHideReason : HiddenReasonCheck
{
    /// <summary>
    /// Проверяет, был ли элемент скрыт непосредственно в активном виде.
    /// </summary>
    /// <param name="element">Проверяемый элемент.</param>
    /// <param name="view">Активный вид.</param>
    /// <param name="isRussian">Русская локализация отчета.</param>
    /// <returns>Результат правила или <see langword="null"/>.</returns>
    public HiddenReasonResult? Evaluate(Element element, View view, bool isRussian)
    {
        // True only for elements hidden individually in this view, which is what the unhide fix
        // reverses.
        if (!element.IsHidden(view))
            return null;

        return HiddenReasonResult.Create(
            HiddenReason.DirectHide,
            "Скрыт прямо в этом виде",
            "Hidden directly in this view",
            "Элементы скрыты в активном виде через Hide in View и показываются только повторной командой Reveal Hidden Elements.",
            StringTable.StringResource107(),
            isRussian,
            null,
            new FixPayload
            {
                Kind = FixKind.UnhideElement,
                FixButtonLabelRu = "Показать / отменить скрытие",
                FixButtonLabelEn = "Unhide / undo hiding",
                FixButtonLabel = isRussian ? "Показать / отменить скрытие" : "Unhide / undo hiding",
            },
            null,
            null);
    }
}
