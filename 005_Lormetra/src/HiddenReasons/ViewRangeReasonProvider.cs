/*
 * Decides whether a plan view's View Range hides an element, returning a ViewRange result or null.
 * Evaluate resolves the top clip and view depth planes to absolute elevations through
 * GetViewPlaneElevation, then reports an element whose vertical span lies wholly beyond them. For
 * doors and windows it then tests the cut plane against the element's span above its level. It
 * tries this first as level-relative offsets, then as absolute elevations. Unlimited planes
 * resolve to double.MaxValue or double.MinValue, so they never exclude anything.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;
using Strings;

namespace HiddenReasons;

/// <summary>
/// Checks whether an element is outside a plan view's View Range.
///
/// It reports two cases. In the first, the element's height span lies entirely
/// above the top clip plane or entirely below the view depth. In the second, which
/// applies to doors and windows, the element's own span above its level never
/// reaches the cut plane.
///
/// Only plan views are checked.
/// </summary>
public sealed partial class ViewRangeReasonProvider : HiddenReasonCheck
{
    /// <summary>
    /// Every plane comparison is widened by this tolerance, so a span that touches a plane counts
    /// as inside; with an upper bound of 10 ft, a zMin of 10.00002 ft is not above it.
    /// </summary>
    private const double ZEpsilon = 3.280839895013123e-05; // 0.01 mm in feet

    public HiddenReasonResult? Evaluate(Element element, View view, bool useRussian)
    {
        if (view is not ViewPlan plan) return null;

        var range = plan.GetViewRange();

        var hasExtents    = TryGetElementZExtents(element, out var zMin, out var zMax);
        var hasOwnExtents = TryGetElementOwnExtents(element, out var ownLo, out var ownHi);
        // TryGetElementZExtents falls back to the own extents, so hasOwnExtents implies
        // hasExtents; this exit means no span could be found at all.
        if (!hasExtents && !hasOwnExtents) return null;

        var viewTop    = GetViewPlaneElevation(range, PlanViewPlane.TopClipPlane,   plan);
        var viewDepth  = GetViewPlaneElevation(range, PlanViewPlane.ViewDepthPlane, plan);
        // Max and Min keep the test right whichever plane is higher; an unlimited top stays
        // MaxValue after adding ZEpsilon, so nothing is ever above it, and an unlimited depth of
        // MinValue puts nothing below.
        var upperBound = Math.Max(viewTop, viewDepth);
        var lowerBound = Math.Min(viewTop, viewDepth);

        if (hasExtents)
        {
            // Element entirely above the view's top clip plane.
            bool entirelyAbove = zMin > upperBound + ZEpsilon;
            // Element entirely below the view depth — also hidden.
            bool entirelyBelow = zMax < lowerBound - ZEpsilon;

            // Example: top at 7.5 ft, depth at 0 ft, element from 9 to 12 ft gives 9 > 7.5 +
            // ZEpsilon, so it is above; an element from 2 to 12 ft crosses the range and falls
            // through.
            if (entirelyAbove || entirelyBelow)
            {
                var reasonRu = entirelyAbove ? StringTable.StringResource188() : StringTable.StringResource187();
                var reasonEn = entirelyAbove ? StringTable.StringResource190() : StringTable.StringResource189();
                return HiddenReasonResult.Create(
                    HiddenReason.ViewRange,
                    titleRu:        StringTable.StringResource191(),
                    titleEn:        StringTable.StringResource192(),
                    descriptionRu:  StringTable.StringResource193() + reasonRu + StringTable.StringResource194(),
                    descriptionEn:  StringTable.StringResource195() + reasonEn + StringTable.StringResource196(),
                    useRussian:     useRussian,
                    detailRu:       reasonRu,
                    detailEn:       reasonEn);
            }
        }

        // Doors and windows: the cut plane must cross the element's own height span
        // above its level, otherwise the plan does not show it.
        if (OwnElevationCanBeClipped(element))
        {
            var viewCut = GetViewPlaneElevation(range, PlanViewPlane.CutPlane, plan);
            if (viewCut != double.MaxValue && viewCut != double.MinValue)
            {
                // The level-based span is preferred; otherwise the overall extents are used, which
                // are set here because both lookups failing already returned earlier.
                var lo = hasOwnExtents ? ownLo : zMin;
                var hi = hasOwnExtents ? ownHi : zMax;

                // If the level-relative test does not apply or finds the cut inside, the absolute
                // test below still runs and can report the element.
                if (TryEvaluateViewRangeLevelClipping(element, plan, range, out var cutOutsideOwnSpan) &&
                    cutOutsideOwnSpan)
                {
                    return ElementOutsideCutPlane(useRussian);
                }

                // E.g. a span from 5 to 8 ft with the cut at 4 ft gives 5 - ZEpsilon > 4, so the
                // element is outside the cut plane.
                if (!(lo - ZEpsilon <= viewCut &&
                      hi + ZEpsilon >= viewCut))
                {
                    return ElementOutsideCutPlane(useRussian);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Both cut-plane paths share this result, so their text is identical and carries no
    /// element-specific detail.
    /// </summary>
    private static HiddenReasonResult ElementOutsideCutPlane(bool useRussian) =>
        HiddenReasonResult.Create(
            HiddenReason.ViewRange,
            titleRu: StringTable.StringResource191(),
            titleEn: StringTable.StringResource192(),
            descriptionRu: StringTable.StringResource197(),
            descriptionEn: StringTable.StringResource198(),
            useRussian: useRussian,
            detailRu: StringTable.StringResource199(),
            detailEn: StringTable.StringResource200());

    /// <summary>
    /// Compares the cut plane offset with the element's own span when both the cut plane
    /// and the element refer to the view's own level.
    /// </summary>
    private static bool TryEvaluateViewRangeLevelClipping(Element element, ViewPlan plan, PlanViewRange range, out bool cutOutsideOwnSpan)
    {
        // False means the comparison does not apply and leaves the flag false; true means the flag
        // holds the answer.
        cutOutsideOwnSpan = false;

        var genLevel = plan.GenLevel;
        if (genLevel == null) return false;

        var cutLevelId = range.GetLevelId(PlanViewPlane.CutPlane);
        // Either the Current marker or the level's own id puts the cut offset on the same base as
        // the element's relative values.
        if (!(IsBuiltIn(cutLevelId, PlanViewRange.Current) || IsBuiltIn(cutLevelId, genLevel.Id)))
            return false;

        var ownLevel = GetElementLevel(element);
        if (ownLevel == null || ownLevel.Id != genLevel.Id) return false;

        if (!TryGetElementRelativeExtents(element, out var relLo, out var relHi))
            return false;

        var cutOffset = range.GetOffset(PlanViewPlane.CutPlane);
        // A height counts only when positive; e.g. relLo 3 and relHi 4 give a span of 3 to 7, so a
        // cut offset of 2.5 is outside, while a missing or non-positive height collapses the span
        // to 3.
        var relTop    = relHi.HasValue && relHi.Value > 0 ? relLo + relHi.Value : relLo;
        cutOutsideOwnSpan = cutOffset < relLo - ZEpsilon || cutOffset > relTop + ZEpsilon;
        return true;
    }

    // ---- Element Z-extent helpers ----

    private static bool TryGetElementZExtents(Element element, out double zMin, out double zMax)
    {
        // Sources are tried in order: model bounding box, door/window level span, location point,
        // then curve endpoints; on failure both outputs stay 0.
        zMin = zMax = 0;

        // Primary: use bounding box
        var bb = element.get_BoundingBox(null);
        if (bb != null && bb.Max.Z >= bb.Min.Z)
        {
            zMin = bb.Min.Z;
            zMax = bb.Max.Z;
            return true;
        }

        // Fallback: absolute elevation from level + offsets
        if (TryGetElementOwnExtents(element, out zMin, out zMax))
            return true;

        if (element.Location is LocationPoint lp)
        {
            zMin = zMax = lp.Point.Z;
            return true;
        }

        // For LocationCurve elements use the curve endpoints.
        if (element.Location is LocationCurve lc && lc.Curve != null)
        {
            zMin = Math.Min(lc.Curve.GetEndPoint(0).Z, lc.Curve.GetEndPoint(1).Z);
            zMax = Math.Max(lc.Curve.GetEndPoint(0).Z, lc.Curve.GetEndPoint(1).Z);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only doors and windows get a span here: level ProjectElevation plus the relative values,
    /// e.g. level at 10 ft, relLo 3 and relHi 4 give 13 to 17 ft.
    /// </summary>
    private static bool TryGetElementOwnExtents(Element element, out double zMin, out double zMax)
    {
        zMin = zMax = 0;

        if (!OwnElevationCanBeClipped(element))
            return false;

        var level = GetElementLevel(element);
        if (level == null) return false;

        if (!TryGetElementRelativeExtents(element, out var relLo, out var relHi))
            return false;

        var levelElevation = level.ProjectElevation;
        zMin = levelElevation + relLo;
        zMax = relHi.HasValue && relHi.Value > 0 ? zMin + relHi.Value : zMin;
        return true;
    }

    /// <summary>
    /// A known category other than door or window ends the check; INVALID or an exception falls
    /// through to comparing the numeric category id with the two enum values.
    /// </summary>
    private static bool OwnElevationCanBeClipped(Element element)
    {
        var category = element.Category;
        if (category == null)
            return false;

        try
        {
            var builtInCategory = category.BuiltInCategory;
            if (builtInCategory is BuiltInCategory.OST_Windows or BuiltInCategory.OST_Doors)
                return true;

            if (builtInCategory != BuiltInCategory.INVALID)
                return false;
        }
        catch
        {
            // ignore and keep checking the serialized category id below
        }

        var categoryId = ElementIdExtensions.ToLong(category.Id);
        return categoryId == (long)BuiltInCategory.OST_Windows ||
               categoryId == (long)BuiltInCategory.OST_Doors;
    }

    /// <summary>
    /// Returns the first listed parameter that exists, has a value and stores a double, skipping
    /// any that throw; null otherwise.
    /// </summary>
    private static double? GetDouble(Element element, params BuiltInParameter[] parameters)
    {
        foreach (var param in parameters)
        {
            try
            {
                var p = element.get_Parameter(param);
                if (p != null && p.HasValue && p.StorageType == StorageType.Double)
                    return p.AsDouble();
            }
            catch
            {
                // Some parameters may not be on every element type; try the next one.
            }
        }

        return null;
    }

    /// <summary>
    /// A missing GenLevel or fixed level counts as elevation 0. E.g. GenLevel at 10 ft, LevelAbove
    /// with offset -1 ft and a level at 20 ft gives 19 ft; with no level above, 9 ft.
    /// </summary>
    private static double GetViewPlaneElevation(PlanViewRange range, PlanViewPlane plane, ViewPlan plan)
    {
        var levelId = range.GetLevelId(plane);
        var offset  = range.GetOffset(plane);

        // Unlimited / invalid level → open bounds, otherwise the view's own level elevation
        if (IsBuiltIn(levelId, PlanViewRange.Unlimited) || levelId == ElementId.InvalidElementId)
        {
            if (plane == PlanViewPlane.TopClipPlane)    return double.MaxValue;
            if (plane == PlanViewPlane.ViewDepthPlane)  return double.MinValue;
            if (plane == PlanViewPlane.BottomClipPlane) return double.MinValue;
            // Any other plane, such as the cut plane, with an unlimited or invalid level gets the
            // view's level elevation without its offset.
            return GetLevelElevation(plan.GenLevel);
        }

        if (IsBuiltIn(levelId, PlanViewRange.Current))
            return GetLevelElevation(plan.GenLevel) + offset;

        if (IsBuiltIn(levelId, PlanViewRange.LevelAbove))
        {
            var above = FindAdjacentLevel(plan.Document, plan.GenLevel, above: true);
            return GetLevelElevation(above ?? plan.GenLevel) + offset;
        }

        if (IsBuiltIn(levelId, PlanViewRange.LevelBelow))
        {
            var below = FindAdjacentLevel(plan.Document, plan.GenLevel, above: false);
            return GetLevelElevation(below ?? plan.GenLevel) + offset;
        }

        // Fixed level
        var levelElem = plan.Document.GetElement(levelId) as Level;
        return GetLevelElevation(levelElem) + offset;
    }

    private static double GetLevelElevation(Level? level) => level?.ProjectElevation ?? 0;

    /// <summary>
    /// Numeric comparison lets the PlanViewRange marker ids match like ordinary level ids.
    /// </summary>
    private static bool IsBuiltIn(ElementId first, ElementId second) =>
        ElementIdExtensions.ToLong(first) == ElementIdExtensions.ToLong(second);

    /// <summary>
    /// Picks the nearest level strictly higher or lower by ProjectElevation, null if none; e.g.
    /// levels at 0, 10 and 20 ft with GenLevel at 10 give 20 above and 0 below.
    /// </summary>
    private static Level? FindAdjacentLevel(Document doc, Level? level, bool above)
    {
        if (level == null) return null;
        var genZ = level.ProjectElevation;
        var levels = new FilteredElementCollector(doc)
            .OfClass(typeof(Level))
            .Cast<Level>();

        return above
            ? levels.Where(l => l.ProjectElevation > genZ).OrderBy(l => l.ProjectElevation).FirstOrDefault()
            : levels.Where(l => l.ProjectElevation < genZ).OrderByDescending(l => l.ProjectElevation).FirstOrDefault();
    }
}
