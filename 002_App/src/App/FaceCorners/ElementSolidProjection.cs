/*
 * Measures how far an element's solid geometry reaches along a given direction. Fine-detail,
 * visible geometry is walked, and geometry instances are opened recursively. Both endpoints of
 * every edge of each solid with non-negligible volume are collected. ProjectionMath.ProjectedSpan
 * then reduces these points to one value along localPositiveX.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Core;
using Lormetra.Segments.Domain.ValueObjects;

namespace App.FaceCorners;

internal static class ElementSolidProjection
{
    public static bool TryGetSolidProjection(
        Element element,
        Vector3D localPositiveX,
        out double solidVolume)
    {
        // The out value is set first so that every early false return reports 0.
        solidVolume = 0;

        if (element is null || localPositiveX.IsZeroLength)
        {
            return false;
        }

        Options options = new()
        {
            ComputeReferences = false,
            DetailLevel = ViewDetailLevel.Fine,
            IncludeNonVisibleObjects = false
        };

        GeometryElement geometryElement = element.get_Geometry(options);
        if (geometryElement is null)
        {
            return false;
        }

        var points = new List<Point3D>();
        CollectPoints(geometryElement, points);

        if (points.Count == 0)
        {
            return false;
        }

        solidVolume = ProjectionMath.ProjectedSpan(points, localPositiveX);

        // A span of zero or less still returns false, even though points were found.
        return solidVolume > 0.0;
    }

    private static void CollectPoints(
        GeometryElement geometry,
        List<Point3D> points)
    {
        foreach (GeometryObject obj in geometry)
        {
            // Solids at or below 1e-12 volume are skipped. Their edges never reach the point list,
            // so empty or degenerate solids cannot widen the span.
            if (obj is Solid solid && solid.Volume > 1e-12)
            {
                CollectPoints(solid, points);
                continue;
            }

            if (obj is GeometryInstance instance)
            {
                // Instance geometry is read through GetInstanceGeometry, so nested points come out
                // in the same model coordinates as top-level solids.
                if (instance.GetInstanceGeometry() is { } instanceGeo)
                {
                    CollectPoints(instanceGeo, points);
                }
            }
        }
    }

    private static void CollectPoints(
        Solid solid,
        List<Point3D> points)
    {
        // Only edge endpoints are recorded, so a curved edge contributes just its two ends.
        foreach (Edge edge in solid.Edges)
        {
            Curve curve = edge.AsCurve();
            if (curve is not null)
            {
                points.Add(GeometryConverter.ToPoint3D(curve.GetEndPoint(0)));
                points.Add(GeometryConverter.ToPoint3D(curve.GetEndPoint(1)));
            }
        }
    }
}
