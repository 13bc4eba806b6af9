// Stand-in for the CAD host's API: Category.GetCategory, a document's category by its built-in id.
namespace Autodesk.Revit.DB;

public partial class Category
{
    public static Category? GetCategory(Document document, BuiltInCategory categoryId) => document.Settings.Categories.get_Item(categoryId);
}
