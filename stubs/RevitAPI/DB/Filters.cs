// Stand-in for the CAD host's API (element collectors and filters) over the stand-in's in-memory
// model. A collector built with a view id keeps only the elements that view shows.
using System.Collections;
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB;

public class FilteredElementCollector : IEnumerable<Element>
{
    private IEnumerable<Element> _items;

    /// <summary>
    /// Here a collector can be enumerated with no filter applied and yields every element, unlike
    /// the host, which throws when a collector with no filter is read.
    /// </summary>
    public FilteredElementCollector(Document document)
    {
        _items = document.AllElements().ToList();
    }

    public FilteredElementCollector(Document document, ElementId viewId)
    {
        var view = document.GetElement(viewId) as View
                   ?? throw new Exceptions.ArgumentException("viewId is not a view of the document.");
        _items = document.AllElements().Where(view.IsShownInView).ToList();
    }

    public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
    {
        _items = elementIds.Select(document.GetElement).OfType<Element>().ToList();
    }

    public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
    public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.Category?.Id.Value == (long)category);
    public FilteredElementCollector OfCategoryId(ElementId categoryId) => Where(e => e.Category?.Id == categoryId);
    public FilteredElementCollector WhereElementIsNotElementType() => Where(e => e is not ElementType);
    public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
    public FilteredElementCollector WhereElementIsViewIndependent() => Where(e => !e.ViewSpecific);
    public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);
    public FilteredElementCollector Excluding(ICollection<ElementId> ids) => Where(e => !ids.Contains(e.Id));
    public IList<Element> ToElements() => _items.ToList();
    public ICollection<ElementId> ToElementIds() => _items.Select(e => e.Id).ToList();
    public Element? FirstElement() => _items.FirstOrDefault();
    public ElementId FirstElementId() => _items.FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
    public int GetElementCount() => _items.Count();
    public IEnumerator<Element> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private FilteredElementCollector Where(Func<Element, bool> predicate)
    {
        _items = _items.Where(predicate).ToList();
        return this;
    }
}

public abstract class ElementFilter
{
    public abstract bool PassesFilter(Element element);
    public bool PassesFilter(Document document, ElementId id) => document.GetElement(id) is { } e && PassesFilter(e);
}

public class ElementIdSetFilter : ElementFilter
{
    private readonly HashSet<ElementId> _ids;
    public ElementIdSetFilter(ICollection<ElementId> ids) { _ids = ids.ToHashSet(); }
    public override bool PassesFilter(Element element) => _ids.Contains(element.Id);
}

public class ExclusionFilter : ElementFilter
{
    private readonly HashSet<ElementId> _ids;
    public ExclusionFilter(ICollection<ElementId> ids) { _ids = ids.ToHashSet(); }
    public override bool PassesFilter(Element element) => !_ids.Contains(element.Id);
}

public class ElementCategoryFilter : ElementFilter
{
    private readonly ElementId _category;
    public ElementCategoryFilter(BuiltInCategory category) { _category = new ElementId(category); }
    public ElementCategoryFilter(ElementId categoryId) { _category = categoryId; }
    public override bool PassesFilter(Element element) => element.Category?.Id == _category;
}

public class ElementMulticategoryFilter : ElementFilter
{
    private readonly HashSet<ElementId> _categories;
    public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) { _categories = categoryIds.ToHashSet(); }
    public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { _categories = categories.Select(c => new ElementId(c)).ToHashSet(); }
    public override bool PassesFilter(Element element) => element.Category is { } c && _categories.Contains(c.Id);
}

public class ElementClassFilter : ElementFilter
{
    private readonly Type _type;
    public ElementClassFilter(Type type) { _type = type; }
    public override bool PassesFilter(Element element) => _type.IsInstanceOfType(element);
}

public class ElementIsElementTypeFilter : ElementFilter
{
    private readonly bool _inverted;
    public ElementIsElementTypeFilter(bool inverted) { _inverted = inverted; }
    public override bool PassesFilter(Element element) => element is ElementType != _inverted;
}

public class LogicalAndFilter : ElementFilter
{
    private readonly IList<ElementFilter> _filters;
    public LogicalAndFilter(IList<ElementFilter> filters) { _filters = filters; }
    public LogicalAndFilter(ElementFilter a, ElementFilter b) { _filters = [a, b]; }
    public override bool PassesFilter(Element element) => _filters.All(f => f.PassesFilter(element));
}

public class LogicalOrFilter : ElementFilter
{
    private readonly IList<ElementFilter> _filters;
    public LogicalOrFilter(IList<ElementFilter> filters) { _filters = filters; }
    public LogicalOrFilter(ElementFilter a, ElementFilter b) { _filters = [a, b]; }
    public override bool PassesFilter(Element element) => _filters.Any(f => f.PassesFilter(element));
}

/// <summary>
/// Rules of a view filter, as the model file gives them: [{"parameter":"Comments","equals":"x"}],
/// with "equals", "notEquals", "contains", "greater" or "less"; all rules must hold.
/// </summary>
public class ElementParameterFilter : ElementFilter
{
    private readonly JsonArray _rules;
    internal ElementParameterFilter(JsonArray rules) { _rules = rules; }

    public override bool PassesFilter(Element element) => _rules.OfType<JsonObject>().All(rule => Holds(element, rule));

    private static bool Holds(Element element, JsonObject rule)
    {
        var name = Model.Str(rule, "parameter") ?? string.Empty;
        // Enum.TryParse also accepts numeric text, so a rule naming a number goes to get_Parameter
        // even when no member has that value. Any other name falls back to a lookup by parameter
        // name.
        var p = Enum.TryParse<BuiltInParameter>(name, out var bip) ? element.get_Parameter(bip) : element.LookupParameter(name);
        var text = p is null ? null : p.StorageType == StorageType.ElementId ? p.AsElementId().ToString() : p.AsString() ?? p.AsValueString();
        var number = p?.StorageType is StorageType.Double or StorageType.Integer ? p.AsDouble() + p.AsInteger() * (p.StorageType == StorageType.Integer ? 1 : 0) : double.NaN;
        // Only the first of equals, notEquals, contains, greater and less found in a rule is
        // tested, in that order. A rule with none of them holds whenever the parameter exists. A
        // missing parameter makes notEquals true and greater or less false, since NaN compares
        // false.
        if (rule["equals"] is JsonValue eq) return text == eq.ToString();
        if (rule["notEquals"] is JsonValue ne) return text != ne.ToString();
        if (rule["contains"] is JsonValue c) return text?.Contains(c.ToString(), StringComparison.OrdinalIgnoreCase) == true;
        if (rule["greater"] is JsonValue g) return number > g.GetValue<double>();
        if (rule["less"] is JsonValue l) return number < l.GetValue<double>();
        return p is not null;
    }
}

/// <summary>A view filter: "categories" (names or ids) and optional "rules" (see ElementParameterFilter).</summary>
public class ParameterFilterElement : Element
{
    internal ParameterFilterElement(Document document, JsonObject data) : base(document, data) { }

    public ICollection<ElementId> GetCategories() =>
        (Data["categories"] as JsonArray ?? []).Select(n => Document.Settings.Categories.FromData(n)?.Id).OfType<ElementId>().ToList();

    public ElementFilter? GetElementFilter() => Data["rules"] is JsonArray { Count: > 0 } rules ? new ElementParameterFilter(rules) : null;

    internal bool Matches(Element element)
    {
        var categories = GetCategories();
        // An element with no category never matches. An empty category list admits any categorized
        // element, and having no rules admits all of those.
        if (element.Category is not { } c || categories.Count > 0 && !categories.Contains(c.Id)) return false;
        return GetElementFilter()?.PassesFilter(element) ?? true;
    }
}
