using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Abstractions;

public interface ICadSegmentSnapTargetProvider
{
    /// <summary>
    /// Anchors are returned per mark as a read-only list, so callers cannot add or remove entries.
    /// </summary>
    IReadOnlyList<SegmentSnapAnchor> GetAnchors(string markId);
}

public readonly record struct SegmentSnapAnchor(
    SnapAnchorKind Kind,
    Point3D Point,
    // Edge context. This lets snap choice remain center-line accurate
    // while placement can use the face endpoints of the hosted CAD line.
    Point3D EdgeStart,
    Point3D EdgeEnd,
    Point3D SegmentStartPoint,
    Point3D PlacementStartPoint,
    Vector3D Direction,
    Vector3D Normal);
