using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;
using Strings;

namespace HiddenReasons;

/// <summary>
/// Диагностика категории Revit: элемент скрыт из-за visibility категории в активном виде.
/// </summary>
public sealed class CategoryHiddenReason : HiddenReasonCheck
{
    /// <summary>
    /// Проверяет видимость категории элемента в активном виде.
    /// </summary>
    /// <param name="element">Проверяемый элемент.</param>
    /// <param name="view">Активный вид.</param>
    /// <param name="isRussian">Русская локализация отчета.</param>
    /// <returns>Результат правила или <see langword="null"/>.</returns>
    public HiddenReasonResult? Evaluate(Element element, View view, bool isRussian)
    {
        var category = element.Category;
        if (category is null)
            return null;

        // Only category hiding in this view is checked; the name is read after the test so it is
        // fetched only when a result is built.
        if (!view.GetCategoryHidden(category.Id))
            return null;

        string categoryName = category.Name;

        return HiddenReasonResult.Create(
            HiddenReason.CategoryHidden,
            "Категория скрыта в активном виде",
            "Category is turned off",
            StringTable.StringResource72() + categoryName + StringTable.StringResource73(),
            StringTable.StringResource74() + categoryName + StringTable.StringResource75(),
            isRussian,
            categoryName);
    }
}
