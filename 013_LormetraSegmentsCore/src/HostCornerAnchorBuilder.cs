using System;
using System.Collections.Generic;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

/// <summary>
/// Builds face-corner snap anchors from an ordered host-face outer loop (wall interior convention).
/// Engine-agnostic: the host passes the outer-loop corners.
/// </summary>
public static class HostCornerAnchorBuilder
{
    /// <summary>
    /// Builds inward-oriented anchors at each distinct outer-loop corner.
    /// Interior orientation uses the centroid of the distinct corners.
    /// </summary>
    public static IReadOnlyList<SegmentSnapAnchor> BuildFromLoop(
        IReadOnlyList<Point3D> loopCorners,
        Vector3D normal,
        double dedupeToleranceFeet)
    {
        if (loopCorners is null)
            throw new ArgumentNullException(nameof(loopCorners));

        if (loopCorners.Count < 3)
            return Array.Empty<SegmentSnapAnchor>();

        // The interior point is the mean of the distinct corners, so duplicate corners do not pull
        // it off-centre.
        var distinct = SegmentFootprint.DeduplicatePoints(loopCorners, dedupeToleranceFeet);

        var centroid = ComputeCentroid(distinct);
        return BuildFromLoop(loopCorners, normal, dedupeToleranceFeet, centroid);
    }

    /// <summary>
    /// Builds anchors at each distinct <paramref name="loopCorners"/> vertex, one per adjacent edge;
    /// orients edge dirs toward <paramref name="faceInteriorPoint"/>.
    /// </summary>
    public static IReadOnlyList<SegmentSnapAnchor> BuildFromLoop(
        IReadOnlyList<Point3D> loopCorners,
        Vector3D normal,
        double dedupeToleranceFeet,
        Point3D faceInteriorPoint)
    {
        if (loopCorners is null)
            throw new ArgumentNullException(nameof(loopCorners));

        if (loopCorners.Count < 3)
            return Array.Empty<SegmentSnapAnchor>();

        var distinct = SegmentFootprint.DeduplicatePoints(loopCorners, dedupeToleranceFeet);
        // A loop that still has three or more corners can collapse below three after
        // deduplication, for example when closing points repeat. It then yields no anchors.
        if (distinct.Count < 3)
            return Array.Empty<SegmentSnapAnchor>();

        var unit = normal.Normalize();
        // There are at most two anchors per corner, one along each adjacent edge.
        var anchors = new List<SegmentSnapAnchor>(distinct.Count * 2);

        for (var i = 0; i < distinct.Count; i++)
        {
            var corner = distinct[i];
            // Indices wrap, so corner 0 pairs with the last corner and the last corner with corner
            // 0.
            var prev = distinct[(i - 1 + distinct.Count) % distinct.Count];
            var next = distinct[(i + 1) % distinct.Count];

            AddAnchor(anchors, corner, prev, unit, faceInteriorPoint);
            AddAnchor(anchors, corner, next, unit, faceInteriorPoint);
        }

        return anchors;
    }

    /// <summary>
    /// Interior point of an outer loop as the average of its edge midpoints.
    /// </summary>
    public static Point3D ComputeFaceInteriorFromOuterLoop(IReadOnlyList<Point3D> outerLoopCorners)
    {
        if (outerLoopCorners is null)
            throw new ArgumentNullException(nameof(outerLoopCorners));

        if (outerLoopCorners.Count < 3)
            throw new ArgumentException("At least three corners are required.", nameof(outerLoopCorners));

        var cx = 0.0;
        var cy = 0.0;
        var cz = 0.0;
        // Each corner enters two midpoints at half weight, so this equals the plain mean of the
        // given corners, duplicates included. For the square (0,0),(2,0),(2,2),(0,2) it gives
        // (1,1).
        for (var i = 0; i < outerLoopCorners.Count; i++)
        {
            var p0 = outerLoopCorners[i];
            var p1 = outerLoopCorners[(i + 1) % outerLoopCorners.Count];
            var mid = new Point3D((p0.X + p1.X) / 2, (p0.Y + p1.Y) / 2, (p0.Z + p1.Z) / 2);
            cx += mid.X;
            cy += mid.Y;
            cz += mid.Z;
        }

        var n = outerLoopCorners.Count;
        return new Point3D(cx / n, cy / n, cz / n);
    }

    private static void AddAnchor(
        List<SegmentSnapAnchor> target,
        Point3D corner,
        Point3D adjacentVertex,
        Vector3D unitNormal,
        Point3D faceInteriorPoint)
    {
        var edge = corner.VectorTo(adjacentVertex);
        // An edge to a coincident neighbour has no direction, so no anchor is added for it.
        if (edge.IsZeroLength)
            return;

        var oriented = OrientInward(edge.Normalize(), unitNormal, corner, faceInteriorPoint);
        target.Add(new SegmentSnapAnchor(
            SnapAnchorKind.HostFaceCorner,
            corner,
            corner,
            adjacentVertex,
            corner,
            corner,
            oriented,
            unitNormal));
    }

    /// <summary>
    /// Orients an edge direction along the face inward width axis so segments extend into the wall.
    /// </summary>
    public static Vector3D OrientInward(
        Vector3D edgeDirection,
        Vector3D planeNormal,
        Point3D corner,
        Point3D faceInteriorPoint)
    {
        var edge = edgeDirection.Normalize();
        var unit = planeNormal.Normalize();
        // The width axis is derived from the edge and the face normal. The edge is flipped when
        // the interior lies on the negative side of that axis.
        var inwardWidth = SegmentFootprint.GetWidthDirection(edge, unit);
        var toInterior = corner.VectorTo(faceInteriorPoint);
        // If the corner coincides with the interior point, no side can be chosen and the edge is
        // kept as given.
        if (toInterior.IsZeroLength)
            return edge;

        // A zero dot product, with the interior exactly on the edge line, keeps the original
        // direction.
        return toInterior.Dot(inwardWidth) >= 0 ? edge : edge.Negate();
    }

    private static Point3D ComputeCentroid(IReadOnlyList<Point3D> points)
    {
        var x = 0.0;
        var y = 0.0;
        var z = 0.0;
        foreach (var p in points)
        {
            x += p.X;
            y += p.Y;
            z += p.Z;
        }

        var n = points.Count;
        return new Point3D(x / n, y / n, z / n);
    }
}
