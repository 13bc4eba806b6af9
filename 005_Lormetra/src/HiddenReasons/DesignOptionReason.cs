/*
 * Reports an element as hidden when it belongs to a design option that is not primary. Evaluate
 * reads the element's option, stops for main-model elements and primary-option elements, then
 * tries to find the option set's name through the option's set-id parameter. It uses the set name,
 * when found, in a location string and in Russian and English explanations, and passes them to
 * HiddenReasonResult.Create.
 */
using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;
using Strings;

namespace HiddenReasons;

/// <summary>
/// Диагностика Design Option: элемент принадлежит неактивному варианту дизайна.
/// </summary>
public sealed class DesignOptionReason : HiddenReasonCheck
{
    /// <summary>
    /// Проверяет принадлежность элемента к неактивному варианту.
    /// </summary>
    /// <param name="element">Проверяемый элемент.</param>
    /// <param name="view">Активный вид.</param>
    /// <param name="isRussian">Русская локализация отчета.</param>
    /// <returns>Результат правила или <see langword="null"/>.</returns>
    public HiddenReasonResult? Evaluate(Element element, View view, bool isRussian)
    {
        var option = element.DesignOption;
        // Elements in the main model have no design option, so null ends the check here.
        if (option is null)
            return null;

        if (option.IsPrimary)
            return null;

        var document = element.Document;
        // setName stays empty if the parameter is missing, the set element is not found, or any
        // read throws; an empty name drops the set part from the location and both explanations.
        string setName = string.Empty;
        try
        {
            var parameter = option.get_Parameter(BuiltInParameter.OPTION_SET_ID);
            if (parameter is not null)
                setName = document.GetElement(parameter.AsElementId())?.Name ?? string.Empty;
        }
        catch
        {
        }

        string optionName = option.Name;
        // For a set named "Roof" and an option named "Flat", the location is "Roof / Flat"; with
        // no set name it is just "Flat".
        string locationRu = string.IsNullOrEmpty(setName)
            ? optionName
            : setName + " / " + optionName;
        string explanationRu = "Элемент «" + optionName + "»" +
            (string.IsNullOrEmpty(setName) ? " " : " из набора «" + setName + "» ") +
            "не входит в Primary-вариант активного дизайн-варианта. Активируйте его или выберите другой вариант; файл менять не нужно.";
        string explanationEn = "Element " + optionName + StringTable.StringResource90() +
            (string.IsNullOrEmpty(setName) ? " " : " of " + setName + " ") +
            "is outside the active design option. Activate it or select another option; no file changes are required.";

        // The null after the location is the fix-payload argument, so this result carries no fix
        // payload.
        return HiddenReasonResult.Create(
            HiddenReason.DesignOption,
            "Неактивный вариант",
            "Inactive option",
            explanationRu,
            explanationEn,
            isRussian,
            locationRu,
            null,
            null,
            null);
    }
}
