/*
 * Narrows snap anchors to those on the placement plane that face its way. An anchor is kept only
 * if its unit normal is within the compatibility threshold of the plane's and the plane distance
 * of its segment start does not exceed PlaneToleranceFeet. Input order is kept, and an empty
 * result means nothing qualified.
 */
namespace Lormetra.Segments.Core;

using System.Collections.Generic;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain.ValueObjects;

/// <summary>Keeps same-plane anchors for host-face / vertical snap.</summary>
public static class SegmentSnapAnchorFilter
{
    /// <summary>
    /// A dot product of at least 0.99 allows about 8.1 degrees; opposite normals give -1 and are
    /// dropped.
    /// </summary>
    private const double NormalCompatibilityThreshold = 0.99;

    public static IReadOnlyList<SegmentSnapAnchor> FilterToPlacementPlane(
        IReadOnlyList<SegmentSnapAnchor> anchors,
        Point3D planeOrigin,
        Vector3D planeNormal,
        SnapOptions options)
    {
        if (anchors == null) throw new System.ArgumentNullException(nameof(anchors));
        Vector3D normalizedPlane = planeNormal.Normalize();
        var filtered = new List<SegmentSnapAnchor>();

        foreach (SegmentSnapAnchor anchor in anchors)
        {
            Vector3D anchorNormal = anchor.Normal.Normalize();
            if (anchorNormal.Dot(normalizedPlane) < NormalCompatibilityThreshold)
                continue;

            double distAlongNormal = SegmentFootprint.DistancePointToPlane(
                anchor.SegmentStartPoint,
                planeOrigin,
                normalizedPlane);
            if (distAlongNormal > options.PlaneToleranceFeet)
                continue;

            filtered.Add(anchor);
        }

        return filtered;
    }
}
