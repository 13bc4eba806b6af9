/*
 * Builds a ChangedSegment marker for an edge of a picked face. The edge's curve is mapped through
 * localToDocumentTransform, and the insertion point is placed on that curve near pickedPoint. The
 * curve's start-to-end direction and the supplied north vector become the marker's axis and
 * normal.
 */
using System;
using Autodesk.Revit.DB;
using Lormetra.Segments.Domain.ValueObjects;
using Model;

namespace App.FaceCorners;

public sealed class EdgeMarkerFactory
{
    public ChangedSegment CreateEdgeMarker(
        PlanarFace selectedFace,
        Edge orientationEdge,
        Transform documentToSourceTransform,
        Transform localToDocumentTransform,
        XYZ pickedPoint,
        Guid profileId,
        Vector3D documentNorth)
    {
        if (selectedFace is null)
        {
            throw new ArgumentNullException(nameof(selectedFace));
        }

        if (orientationEdge is null)
        {
            throw new ArgumentNullException(nameof(orientationEdge));
        }

        if (documentToSourceTransform is null)
        {
            throw new ArgumentNullException(nameof(documentToSourceTransform));
        }

        if (localToDocumentTransform is null)
        {
            throw new ArgumentNullException(nameof(localToDocumentTransform));
        }

        // Every point and direction below is taken from this mapped curve, so they all share the
        // frame produced by localToDocumentTransform.
        Curve localCurve = orientationEdge
            .AsCurve()
            .CreateTransformed(localToDocumentTransform);

        XYZ insertionPoint = GetInsertionPoint(localCurve, pickedPoint);

        // This is the chord from endpoint 0 to endpoint 1, not the tangent, so an arc edge gives
        // its straight-line direction. For example, endpoints (0,0,0) and (3,4,0) give
        // (0.6,0.8,0).
        XYZ positiveX = (localCurve.GetEndPoint(1) - localCurve.GetEndPoint(0)).Normalize();
        XYZ outwardNormal = GeometryConverter.ToXYZ(documentNorth).Normalize();

        return new ChangedSegment(
            profileId,
            GeometryConverter.ToPoint3D(insertionPoint),
            GeometryConverter.ToVector3D(positiveX),
            GeometryConverter.ToVector3D(outwardNormal),
            false,
            0d,
            0d);
    }

    /// <summary>
    /// Falls back to the curve's start point in two cases: when nothing was picked, and when
    /// Project finds no result, so the marker always gets a location.
    /// </summary>
    private static XYZ GetInsertionPoint(
        Curve localCurve,
        XYZ pickedPoint)
    {
        if (pickedPoint == null)
        {
            return localCurve.GetEndPoint(0);
        }
        
        return localCurve.Project(pickedPoint)?.XYZPoint
            ?? localCurve.GetEndPoint(0);
    }
}
