// Stand-in for the CAD host's API (Autodesk.Revit.DB.Category): categories are the built-in
// ones (named by their BuiltInCategory text in model files) plus any a model file lists under
// "categories".
using System.Collections;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB;

public partial class Category
{
    internal Category(ElementId id, string name, BuiltInCategory builtIn, CategoryType type)
    {
        Id = id; Name = name; BuiltInCategory = builtIn; CategoryType = type;
    }

    public ElementId Id { get; }
    public string Name { get; }
    public BuiltInCategory BuiltInCategory { get; }
    public CategoryType CategoryType { get; }
    /// <summary>
    /// Parent is always null and SubCategories always empty here, while the host links each
    /// category to its subcategories and each subcategory to its parent.
    /// </summary>
    public Category? Parent => null;
    public bool AllowsBoundParameters => CategoryType == CategoryType.Model;
    /// <summary>
    /// Only OST_Tags counts as a tag category here; the host also treats its specific tag
    /// categories, such as room or door tags, as tag categories.
    /// </summary>
    public bool IsTagCategory => BuiltInCategory == BuiltInCategory.OST_Tags;
    public CategoryNameMap SubCategories { get; } = new();
    public bool get_AllowsVisibilityControl(View view) => true;
    public bool get_Visible(View view) => !view.GetCategoryHidden(Id);
    public override bool Equals(object? obj) => obj is Category c && c.Id == Id;
    public override int GetHashCode() => Id.GetHashCode();
}

public class CategoryNameMap : IEnumerable<Category>
{
    private readonly List<Category> _items = [];
    public int Size => _items.Count;
    public IEnumerator<Category> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Categories : IEnumerable<Category>
{
    private static readonly BuiltInCategory[] Annotation =
        [BuiltInCategory.OST_TextNotes, BuiltInCategory.OST_Dimensions, BuiltInCategory.OST_Tags, BuiltInCategory.OST_Grids, BuiltInCategory.OST_Levels];

    private readonly Dictionary<long, Category> _byId = new();

    internal Categories(JsonArray? custom)
    {
        foreach (var bic in Enum.GetValues<BuiltInCategory>().Where(b => b != BuiltInCategory.INVALID))
            Add(new Category(new ElementId(bic), BuiltInName(bic), bic,
                Annotation.Contains(bic) ? CategoryType.Annotation : CategoryType.Model));
        foreach (var node in custom ?? [])
        {
            var o = node!.AsObject();
            Add(new Category(new ElementId(o["id"]!.GetValue<long>()), Model.Str(o, "name") ?? "Category",
                BuiltInCategory.INVALID, Model.EnumOr(o, "type", CategoryType.Model)));
        }
    }

    public int Size => _byId.Count;
    public Category? get_Item(BuiltInCategory category) => _byId.GetValueOrDefault((long)category);
    public Category? get_Item(string name) => _byId.Values.FirstOrDefault(c => c.Name == name);
    public IEnumerator<Category> GetEnumerator() => _byId.Values.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    internal Category? Lookup(ElementId id) => _byId.GetValueOrDefault(id.Value);

    /// <summary>A model file names a category by its BuiltInCategory text, its id, or its name.</summary>
    internal Category? FromData(JsonNode? node)
    {
        if (node is not JsonValue v) return null;
        if (v.TryGetValue<long>(out var id)) return _byId.GetValueOrDefault(id);
        var text = v.ToString();
        return Enum.TryParse<BuiltInCategory>(text, out var bic) ? get_Item(bic) : get_Item(text);
    }

    private void Add(Category c) => _byId[c.Id.Value] = c;

    /// <summary>
    /// Names come from the enum text, e.g. OST_TextNotes gives "Text Notes"; the host shows its own
    /// localized names, which need not match.
    /// </summary>
    private static string BuiltInName(BuiltInCategory bic) =>
        Regex.Replace(bic.ToString()["OST_".Length..], "(?<=[a-z])(?=[A-Z])", " ");
}

public class CategorySet : IEnumerable<Category>
{
    private readonly List<Category> _items = [];
    public int Size => _items.Count;
    public bool IsEmpty => _items.Count == 0;
    public bool Insert(Category category) { if (Contains(category)) return false; _items.Add(category); return true; }
    public bool Contains(Category category) => _items.Contains(category);
    public IEnumerator<Category> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class ElementSet : IEnumerable<Element>
{
    private readonly List<Element> _items = [];
    public int Size => _items.Count;
    public bool IsEmpty => _items.Count == 0;
    public bool Insert(Element element) { if (_items.Contains(element)) return false; _items.Add(element); return true; }
    public bool Contains(Element element) => _items.Contains(element);
    public void Clear() => _items.Clear();
    public IEnumerator<Element> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
