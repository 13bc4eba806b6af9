/*
 * Decides whether an active 3D section box cuts an element away. The corners of the element's
 * bounding box are mapped into the section box's own frame. An axis-aligned overlap test then
 * decides, and only an element lying wholly outside the box produces a result.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

using Lormetra.WhyHidden.Models;

namespace HiddenReasons;

public sealed class SectionBoxHiddenReason : HiddenReasonCheck
{
    public HiddenReasonResult? Evaluate(Element element, View view, bool isRussian)
    {
        if (view is not View3D view3D) return null;
        if (!view3D.IsSectionBoxActive) return null;

        // Passing null requests the model bounding box; elements without one are not judged.
        var elemBbox = element.get_BoundingBox(null);
        if (elemBbox is null) return null;

        var box = view3D.GetSectionBox();
        // The section box's Min and Max are expressed in the box's own frame, so the corners are
        // brought into that frame with the inverse transform before comparing.
        var inverse = box.Transform.Inverse;

        // Starting each bound at the opposite extreme lets the first corner set all six bounds.
        double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
        double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;

        foreach (var corner in Corners(elemBbox))
        {
            XYZ p = inverse.OfPoint(corner);
            minX = Math.Min(minX, p.X); maxX = Math.Max(maxX, p.X);
            minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y);
            minZ = Math.Min(minZ, p.Z); maxZ = Math.Max(maxZ, p.Z);
        }

        // Touching faces count as overlap. For example, an element whose max X is 2.0 against a
        // box min X of 2.0 passes the >= test and yields no result.
        bool intersects =
            maxX >= box.Min.X && minX <= box.Max.X &&
            maxY >= box.Min.Y && minY <= box.Max.Y &&
            maxZ >= box.Min.Z && minZ <= box.Max.Z;

        if (intersects) return null;

        return HiddenReasonResult.Create(
            HiddenReason.SectionBox,
            "Секущая рамка",
            "Section Box",
            "Элемент находится за пределами секущей рамки 3D-вида.",
            "Element lies outside the 3D view's active section box.",
            isRussian);
    }

    /// <summary>
    /// Yields all eight corners of a possibly rotated box, each taken through the box's transform
    /// into model coordinates.
    /// </summary>
    private static IEnumerable<XYZ> Corners(BoundingBoxXYZ b)
    {
        var min = b.Min;
        var max = b.Max;
        var t = b.Transform;
        yield return t.OfPoint(new XYZ(min.X, min.Y, min.Z));
        yield return t.OfPoint(new XYZ(max.X, min.Y, min.Z));
        yield return t.OfPoint(new XYZ(min.X, max.Y, min.Z));
        yield return t.OfPoint(new XYZ(max.X, max.Y, min.Z));
        yield return t.OfPoint(new XYZ(min.X, min.Y, max.Z));
        yield return t.OfPoint(new XYZ(max.X, min.Y, max.Z));
        yield return t.OfPoint(new XYZ(min.X, max.Y, max.Z));
        yield return t.OfPoint(new XYZ(max.X, max.Y, max.Z));
    }
}
