/*
 * Looks for a view filter that hides an element not already hidden directly or by category.
 * Filters come from the view template when the template controls them, otherwise from the view,
 * and are taken in listed order. Among the enabled filters matching the element, the first one
 * decides: if it hides, a named result is returned; if not, the search ends with none. Selection
 * filters match by their id list, and rule-based filters match by category and then by rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

using Lormetra.WhyHidden.Models;
using Nice3point.Revit.Extensions;

namespace HiddenReasons;

/// <summary>
/// Элемент перехвачен фильтром вида. Фильтры перебираются по порядку; первый включённый
/// фильтр, который затрагивает элемент, решает результат.
/// </summary>
public sealed class ViewFilterHiddenReason : HiddenReasonCheck
{
    public HiddenReasonResult? Evaluate(Element element, View view, bool isRussian)
    {
        // Direct hides and category hides end this check with no result.
        if (element.IsHidden(view)) return null;
        var cat = element.Category;
        if (cat is not null && view.GetCategoryHidden(cat.Id)) return null;

        var filterView = EffectiveFilterView(view);
        var filterIds = FilterIds(filterView);
        if (filterIds.Count == 0) return null;

        var doc = element.Document;
        foreach (var fid in filterIds)
        {
            try
            {
                // Disabled and non-matching filters are skipped. A matching filter that does not
                // hide returns null, so later filters are never examined.
                if (!IsEnabled(filterView, fid)) continue;
                if (!AppliesTo(doc, element, fid)) continue;
                if (!Hides(filterView, fid)) return null;

                var name = FilterName(doc, fid);
                return HiddenReasonResult.Create(
                    HiddenReason.ViewFilter,
                    "Фильтр вида скрывает этот элемент",
                    "Applied filter hides this element",
                    $"Фильтр вида «{name}» скрывает элемент этой категории в текущем виде.",
                    $"View Filter «{name}» hides an element of this category in this view.",
                    isRussian,
                    detail: name);
            }
            catch
            {
                // фильтр недоступен в этом типе вида — пробуем следующий
            }
        }

        return null;
    }

    /// <summary>
    /// Если у вида задан шаблон, который управляет параметром фильтров (а не оставляет его
    /// неуправляемым), фильтры живут в шаблоне — читаем их оттуда.
    /// </summary>
    private static View EffectiveFilterView(View view)
    {
        // An unset template id means the view's own filters apply.
        if (!ElementIdExtensions.IsValid(view.ViewTemplateId)) return view;

        try
        {
            var template = view.Document.GetElement(view.ViewTemplateId) as View;
            if (template is null) return view;

            var filtersParamId = new ElementId(BuiltInParameter.VIS_GRAPHICS_FILTERS);
            // If the filters parameter is not among the template's non-controlled parameters, the
            // template owns the filters and is returned. Any exception falls back to the view.
            return !template.GetNonControlledTemplateParameterIds()
                           .Any(id => Same(id, filtersParamId))
                   ? template
                   : view;
        }
        catch { return view; }
    }

    /// <summary>
    /// Compares by numeric value, so two ElementId instances with the same value count as equal.
    /// </summary>
    private static bool Same(ElementId? a, ElementId? b) =>
        ElementIdExtensions.ToLong(a) == ElementIdExtensions.ToLong(b);

    /// <summary>
    /// Uses the ordered list when it is non-empty. An empty or failing read falls back to
    /// GetFilters, and if that also throws, the result is no filters.
    /// </summary>
    private static IReadOnlyList<ElementId> FilterIds(View v)
    {
        try
        {
            var ordered = v.GetOrderedFilters();
            if (ordered.Count > 0) return ordered.ToList();
        }
        catch { }

        try { return v.GetFilters().ToList(); }
        catch { return Array.Empty<ElementId>(); }
    }

    private static string FilterName(Document doc, ElementId fid) =>
        doc.GetElement(fid)?.Name ?? fid.ToString();

    /// <summary>
    /// A filter whose enabled flag cannot be read is assumed enabled.
    /// </summary>
    private static bool IsEnabled(View v, ElementId fid)
    {
        try { return v.GetIsFilterEnabled(fid); }
        catch { return true; }
    }

    /// <summary>
    /// A filter hides when its visibility is off, or when its overrides set projection or cut lines
    /// to the invisible line pattern. Unreadable settings count as not hiding.
    /// </summary>
    private static bool Hides(View v, ElementId fid)
    {
        try
        {
            if (!v.GetFilterVisibility(fid)) return true; // visible=false -> elements of category hidden

            var ogs = v.GetFilterOverrides(fid);
            var invisibleLinesId = ElementIdExtensions.InvisibleLinesId();
            return ogs.ProjectionLinePatternId == invisibleLinesId || ogs.CutLinePatternId == invisibleLinesId;
        }
        catch { return false; }
    }

    /// <summary>
    /// Ids that no longer resolve, or that resolve to neither a selection filter nor a parameter
    /// filter, never match.
    /// </summary>
    private static bool AppliesTo(Document doc, Element element, ElementId fid)
    {
        var filterElement = doc.GetElement(fid);
        if (filterElement is null) return false;

        // SelectionFilterElement — ручная выборка элементов
        if (filterElement is SelectionFilterElement sel)
        {
            try { return sel.GetElementIds().Contains(element.Id); }
            catch { return false; }
        }

        if (filterElement is not ParameterFilterElement pfe) return false;

        return AppliesTo(doc, element, pfe);
    }

    private static bool AppliesTo(Document doc, Element element, ParameterFilterElement pfe)
    {
        if (!MatchesCategories(element, pfe)) return false;

        ElementFilter? root;
        try { root = pfe.GetElementFilter(); }
        catch { root = null; }

        // A filter with no rules matches every element that passed the category test.
        if (root is null) return true; // правила не заданы - все элементы категории

        // Three evaluation paths are tried in turn, and a throw in one moves on to the next. The
        // last path is a collector narrowed to the element's id and then to the rules. The result
        // is false only when every path throws or rejects the element.
        try { if (root.PassesFilter(doc, element.Id)) return true; } catch { }
        try { if (root.PassesFilter(element)) return true; } catch { }

        try
        {
            var coll = new FilteredElementCollector(doc).WherePasses(new ElementIdSetFilter(new[] { element.Id }));
            coll = coll.WherePasses(root);
            return coll.Any();
        }
        catch { }

        return false;
    }

    /// <summary>
    /// An element without a category never matches. A filter with a null or empty category list
    /// matches any element that has a category, and a failing category read matches nothing.
    /// </summary>
    private static bool MatchesCategories(Element element, ParameterFilterElement pfe)
    {
        var cat = element.Category;
        if (cat is null) return false;

        ICollection<ElementId> cats;
        try { cats = pfe.GetCategories(); }
        catch { return false; }

        if (cats is null || cats.Count == 0) return true;

        return cats.Contains(cat.Id);
    }
}
