/*
 * Turns a Revit edge into a straight Model.Segment between its two transformed endpoints. Any
 * curvature between those ends is dropped.
 */
using System;
using Autodesk.Revit.DB;
using Segment = Model.Segment;

namespace App.FaceCorners;

public static class EdgeSegments
{
    public static Segment ToLineSegment(Edge edge, Transform transform)
    {
        if (edge is null)
        {
            throw new ArgumentNullException(nameof(edge));
        }

        if (transform is null)
        {
            throw new ArgumentNullException(nameof(transform));
        }

        // Both null checks run before this line, so the transform is always applied before the
        // endpoints are read.
        Curve curve = edge.AsCurve().CreateTransformed(transform);

        return new Segment(
            GeometryConverter.ToPoint3D(curve.GetEndPoint(0)),
            GeometryConverter.ToPoint3D(curve.GetEndPoint(1)));
    }
}
