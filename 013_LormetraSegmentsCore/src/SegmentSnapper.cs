/*
 * Moves a proposed segment placement onto the nearest suitable anchor. SnapPlacement runs four
 * passes in fixed priority (endpoint, host-face corner, width-side edge, length-side edge) and
 * returns the first that snaps; if none does, the candidate comes back unchanged with DidSnap
 * false and no anchor kind. Each pass builds its result through candidate.WithPlacement with a new
 * start point, direction and normal. All passes share ResolveSnappedNormal, which adopts the
 * anchor's normal only when it faces nearly the same way. The class holds no state, so calls are
 * independent.
 */
namespace Lormetra.Segments.Core;

using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain.ValueObjects;

/// <summary>
/// Resolves the already-snapped transaction placement without WPF or Revit type knowledge.
/// </summary>
public sealed class SegmentSnapper : ISegmentSnapper
{
    /// <summary>
    /// Unit normals with a dot product at or above 0.99, about 8.1 degrees apart, count as facing
    /// the same way.
    /// </summary>
    private const double NormalCompatibilityThreshold = 0.99;
    /// <summary>
    /// Distances or sector scores differing by no more than 1e-6 ft are treated as equal and left
    /// to a secondary rule.
    /// </summary>
    private const double TieTolerance = 1e-6;

    /// <summary>Corner anchors merge when coincident on their footprint plane (row-1 joins).</summary>
    private const double CornerPointToleranceFeet = 1e-6;

    public SnapPlacementResult SnapPlacement(
        SegmentCreationRequest candidate,
        Dimensions candidateDimensions,
        IReadOnlyList<SegmentSnapAnchor> anchors,
        SnapOptions? options = null,
        SnapPlacementContext? context = null)
    {
        if (candidate == null) throw new ArgumentNullException(nameof(candidate));
        if (anchors == null) throw new ArgumentNullException(nameof(anchors));

        SnapOptions resolvedOptions = options ?? SnapOptions.Default;

        // The order sets priority: an End anchor inside the endpoint tolerance wins even when a
        // host-face corner or edge lies closer.
        SnapPlacementResult endpointResult = TrySnapToEndpoint(candidate, anchors, resolvedOptions);
        if (endpointResult.DidSnap)
            return endpointResult;

        SnapPlacementResult hostCornerResult = TrySnapToHostFaceCorner(candidate, anchors, resolvedOptions, context);
        if (hostCornerResult.DidSnap)
            return hostCornerResult;

        SnapPlacementResult edgeResult = TrySnapToEdge(candidate, candidateDimensions, anchors, resolvedOptions);
        if (edgeResult.DidSnap)
            return edgeResult;

        SnapPlacementResult horizontalResult = TrySnapToHorizontalEdge(candidate, anchors, resolvedOptions);
        if (horizontalResult.DidSnap)
            return horizontalResult;

        return new SnapPlacementResult(candidate, false, null);
    }

    private static SnapPlacementResult TrySnapToEndpoint(
        SegmentCreationRequest candidate,
        IReadOnlyList<SegmentSnapAnchor> anchors,
        SnapOptions options)
    {
        SegmentSnapAnchor? bestAnchor = null;
        // Seeding with the tolerance and comparing strictly means an anchor exactly at the
        // tolerance is rejected, and among equally near End anchors the first in the list is kept.
        double bestDistance = options.EndpointToleranceFeet;

        foreach (SegmentSnapAnchor anchor in anchors)
        {
            // Host-face corners are left to the sector-aware corner pass that runs after this one.
            if (anchor.Kind is not SnapAnchorKind.End)
                continue;

            double distance = candidate.StartPoint.DistanceTo(anchor.Point);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestAnchor = anchor;
            }
        }

        if (bestAnchor is null)
            return new SnapPlacementResult(candidate, false, null);

        SegmentSnapAnchor anchorToUse = bestAnchor.Value;
        Vector3D snappedDirection = anchorToUse.Kind == SnapAnchorKind.End
            ? anchorToUse.Direction
            : anchorToUse.Direction.Negate();
        Vector3D snappedNormal = ResolveSnappedNormal(candidate.Normal, anchorToUse.Normal);

        // The start moves exactly onto the anchor point and takes the anchor's direction.
        SegmentCreationRequest snapped = candidate.WithPlacement(
            anchorToUse.Point,
            snappedDirection,
            snappedNormal);

        return new SnapPlacementResult(snapped, true, anchorToUse.Kind);
    }

    /// <summary>
    /// When multiple host-face corners are within capture tolerance, picks the one whose outgoing-edge
    /// sector contains the bottom-chord proposed direction (interior sector), not just closest distance.
    /// </summary>
    private static SnapPlacementResult TrySnapToHostFaceCorner(
        SegmentCreationRequest candidate,
        IReadOnlyList<SegmentSnapAnchor> anchors,
        SnapOptions options,
        SnapPlacementContext? context)
    {
        var hostCornerAnchors = anchors
            .Where(a => a.Kind == SnapAnchorKind.HostFaceCorner)
            .ToList();

        if (hostCornerAnchors.Count == 0)
            return new SnapPlacementResult(candidate, false, null);

        // Anchors emitted for one physical corner are judged together, so their directions compete
        // inside a single group.
        var anchorGroups = GroupAnchorsByFootprintCorner(hostCornerAnchors);

        SegmentSnapAnchor? bestAnchor = null;
        double bestEffectiveDistance = double.MaxValue;

        foreach (var group in anchorGroups)
        {
            // The first member stands for the group's corner; the others lie within 1e-6 ft of it.
            Point3D corner = group[0].Point;

            // Groups outside the capture zone given by SegmentFootprint are skipped before any
            // distance is compared.
            if (!SegmentFootprint.IsInHostCornerCaptureZone(candidate.StartPoint, corner, options, context))
                continue;

            double effectiveDistance = SegmentFootprint.EffectiveHostCornerDistance(
                candidate.StartPoint,
                corner,
                options,
                context);

            // A group clearly farther than the current best is skipped before its anchor is
            // chosen, so only nearer or tied groups reach the selection.
            if (effectiveDistance > bestEffectiveDistance + TieTolerance)
                continue;

            // Within the group, SegmentFootprint picks one anchor from the candidate's start,
            // normal, direction and the side-angle limit, so each group offers a single proposal.
            SegmentSnapAnchor groupProposal = SegmentFootprint.SelectBestHostCornerAnchor(
                corner,
                candidate.StartPoint,
                candidate.Normal,
                group,
                context,
                options.MaxSideAngleDegrees,
                candidate.Direction);

            // A strictly nearer group replaces the best outright.
            if (effectiveDistance < bestEffectiveDistance - TieTolerance)
            {
                bestEffectiveDistance = effectiveDistance;
                bestAnchor = groupProposal;
            }
            else if (System.Math.Abs(effectiveDistance - bestEffectiveDistance) <= TieTolerance
                && bestAnchor.HasValue)
            {
                // On a distance tie, both proposals' directions are scored around this group's
                // corner. The new proposal wins only by more than TieTolerance, so equal scores
                // keep the earlier group.
                double currentSector = SegmentFootprint.HostCornerSectorScore(
                    corner,
                    candidate.StartPoint,
                    candidate.Normal,
                    groupProposal.Direction);
                double existingSector = SegmentFootprint.HostCornerSectorScore(
                    corner,
                    candidate.StartPoint,
                    candidate.Normal,
                    bestAnchor.Value.Direction);

                if (currentSector > existingSector + TieTolerance)
                    bestAnchor = groupProposal;
            }
            else if (System.Math.Abs(effectiveDistance - bestEffectiveDistance) <= TieTolerance
                && !bestAnchor.HasValue)
            {
                bestEffectiveDistance = effectiveDistance;
                bestAnchor = groupProposal;
            }
        }

        if (!bestAnchor.HasValue)
            return new SnapPlacementResult(candidate, false, null);

        SegmentSnapAnchor anchorToUse = bestAnchor.Value;
        Vector3D direction = anchorToUse.Direction.Normalize();
        Vector3D snappedNormal = ResolveSnappedNormal(candidate.Normal, anchorToUse.Normal);

        SegmentCreationRequest snapped = candidate.WithPlacement(anchorToUse.Point, direction, snappedNormal);
        return new SnapPlacementResult(snapped, true, anchorToUse.Kind);
    }

    /// <summary>
    /// Host-face corners come from rotated wall footprints (4 per face). The same corner may be emitted
    /// multiple times with different directions (row-1 joins, bottom/top chords, coplanar floors).
    /// </summary>
    private static List<List<SegmentSnapAnchor>> GroupAnchorsByFootprintCorner(
        IReadOnlyList<SegmentSnapAnchor> hostCornerAnchors)
    {
        // Each anchor joins the first group whose first member lies within
        // CornerPointToleranceFeet, or else starts a new group; groups and members keep input
        // order. Example: points at x 0, 0.0000005 and 0.0000015 ft form two groups. The third is
        // 1.5e-6 from the first group's representative, even though it is only 1e-6 from the
        // second point.
        var groups = new List<List<SegmentSnapAnchor>>();

        foreach (SegmentSnapAnchor anchor in hostCornerAnchors)
        {
            List<SegmentSnapAnchor>? matched = groups.FirstOrDefault(
                g => g[0].Point.DistanceTo(anchor.Point) <= CornerPointToleranceFeet);

            if (matched is null)
            {
                matched = new List<SegmentSnapAnchor>();
                groups.Add(matched);
            }

            matched.Add(anchor);
        }

        return groups;
    }

    private static SnapPlacementResult TrySnapToEdge(
        SegmentCreationRequest candidate,
        Dimensions candidateDimensions,
        IReadOnlyList<SegmentSnapAnchor> anchors,
        SnapOptions options)
    {
        SegmentSnapAnchor? bestAnchor = null;
        Point3D bestProjection = default;
        Point3D bestAdjustedStart = default;
        double bestDistance = options.SideToleranceFeet;
        double bestAdjustedDistance = double.MaxValue;

        foreach (SegmentSnapAnchor anchor in anchors)
        {
            if (anchor.Kind is not (SnapAnchorKind.SideWidthStart or SnapAnchorKind.SideWidthEnd))
                continue;

            // Edges whose direction differs from the candidate's by more than MaxSideAngleDegrees,
            // as SegmentFootprint judges it, are ignored.
            if (!SegmentFootprint.AreParallel(candidate.Direction, anchor.Direction, options.MaxSideAngleDegrees))
                continue;

            // Distance is measured from the candidate start to its projection onto the anchor edge
            // running from EdgeStart to EdgeEnd.
            Point3D projection = SegmentFootprint.ProjectPointOntoSegment(
                candidate.StartPoint,
                anchor.EdgeStart,
                anchor.EdgeEnd);
            double distance = candidate.StartPoint.DistanceTo(projection);

            Point3D adjustedStart = ComputeColinearAppendStart(candidate, candidateDimensions, anchor, projection);
            double adjustedDistance = candidate.StartPoint.DistanceTo(adjustedStart);

            // && binds tighter than ||, so an anchor wins if it is strictly nearer, or if it is
            // tied within 1e-6 and its adjusted start is nearer. Because bestAdjustedDistance
            // starts at MaxValue, an anchor within 1e-6 of SideToleranceFeet is also accepted
            // through the tie clause.
            if (distance < bestDistance ||
                Math.Abs(distance - bestDistance) <= TieTolerance && adjustedDistance < bestAdjustedDistance)
            {
                bestDistance = distance;
                bestAnchor = anchor;
                bestProjection = projection;
                bestAdjustedStart = adjustedStart;
                bestAdjustedDistance = adjustedDistance;
            }
        }

        if (bestAnchor is null)
            return new SnapPlacementResult(candidate, false, null);

        SegmentSnapAnchor anchorToUse = bestAnchor.Value;
        Vector3D direction = anchorToUse.Direction.Normalize();
        Vector3D snappedNormal = ResolveSnappedNormal(candidate.Normal, anchorToUse.Normal);

        // The placement start is the adjusted start, not the projection, so the new segment lines
        // up with the anchor's placement.
        SegmentCreationRequest snapped = candidate.WithPlacement(bestAdjustedStart, direction, snappedNormal);
        return new SnapPlacementResult(snapped, true, anchorToUse.Kind);
    }

    private static Point3D ComputeColinearAppendStart(
        SegmentCreationRequest candidate,
        Dimensions candidateDimensions,
        SegmentSnapAnchor anchor,
        Point3D projection)
    {
        Vector3D unitAlongEdge = anchor.Direction.Normalize();
        // The projection's signed offset along the edge from SegmentStartPoint is carried over to
        // PlacementStartPoint. reversedStart lies one candidate length back, where a segment would
        // end at colinearStart. Example: unit (1,0,0), SegmentStartPoint (0,0,0), projection
        // (3,0,0), PlacementStartPoint (0,0.5,0) and length 4 give colinearStart (3,0.5,0) and
        // reversedStart (-1,0.5,0), and a candidate at (3.1,0.4,0) takes colinearStart.
        double signedEdgeParam = anchor.SegmentStartPoint
            .VectorTo(projection)
            .Dot(unitAlongEdge);

        Point3D colinearStart = anchor.PlacementStartPoint.Translate(unitAlongEdge.Scale(signedEdgeParam));
        Point3D reversedStart = colinearStart.Translate(unitAlongEdge.Scale(-candidateDimensions.Length));

        double forwardDistance = candidate.StartPoint.DistanceTo(colinearStart);
        double reversedDistance = candidate.StartPoint.DistanceTo(reversedStart);
        // A tie keeps colinearStart.
        return reversedDistance < forwardDistance ? reversedStart : colinearStart;
    }

    private static SnapPlacementResult TrySnapToHorizontalEdge(
        SegmentCreationRequest candidate,
        IReadOnlyList<SegmentSnapAnchor> anchors,
        SnapOptions options)
    {
        SegmentSnapAnchor? bestAnchor = null;
        Point3D bestProjection = default;
        Vector3D bestDirection = default;
        double bestDistance = options.SideToleranceFeet;
        double bestAdjustedDistance = double.MaxValue;

        foreach (SegmentSnapAnchor anchor in anchors)
        {
            // Length-side edges skip the parallel test, and the candidate's own direction plays no
            // part in this pass.
            if (anchor.Kind is not (SnapAnchorKind.SideLengthStart or SnapAnchorKind.SideLengthEnd))
                continue;

            Point3D projection = SegmentFootprint.ProjectPointOntoSegment(
                candidate.StartPoint,
                anchor.EdgeStart,
                anchor.EdgeEnd);
            double distance = candidate.StartPoint.DistanceTo(projection);

            // The start is the projection itself, so adjustedDistance equals distance.
            Point3D adjustedStart = projection;
            Vector3D direction = ResolveHorizontalEdgeDirection(candidate, anchor, projection);
            double adjustedDistance = candidate.StartPoint.DistanceTo(adjustedStart);

            if (distance < bestDistance ||
                Math.Abs(distance - bestDistance) <= TieTolerance && adjustedDistance < bestAdjustedDistance)
            {
                bestDistance = distance;
                bestAnchor = anchor;
                bestProjection = adjustedStart;
                bestDirection = direction;
                bestAdjustedDistance = adjustedDistance;
            }
        }

        if (bestAnchor is null)
            return new SnapPlacementResult(candidate, false, null);

        SegmentSnapAnchor anchorToUse = bestAnchor.Value;
        Vector3D snappedNormal = ResolveSnappedNormal(candidate.Normal, anchorToUse.Normal);

        SegmentCreationRequest snapped = candidate.WithPlacement(bestProjection, bestDirection, snappedNormal);
        return new SnapPlacementResult(snapped, true, anchorToUse.Kind);
    }

    private static Vector3D ResolveHorizontalEdgeDirection(
        SegmentCreationRequest candidate,
        SegmentSnapAnchor anchor,
        Point3D projection)
    {
        Vector3D widthDirection = SegmentFootprint.GetWidthDirection(anchor.Direction, anchor.Normal);
        // The new direction is the anchor's width direction, flipped if needed so it points from
        // the edge toward the candidate start. A candidate lying on the edge gives a zero dot
        // product and keeps the unflipped direction.
        return projection.VectorTo(candidate.StartPoint).Dot(widthDirection) >= 0d
            ? widthDirection
            : widthDirection.Negate();
    }

    private static Vector3D ResolveSnappedNormal(Vector3D currentNormal, Vector3D anchorNormal)
    {
        Vector3D currentUnit = currentNormal.Normalize();
        Vector3D anchorUnit = anchorNormal.Normalize();
        // Normals more than about 8.1 degrees apart, opposite ones included, keep the candidate's
        // own normal in unit form; otherwise the anchor's unit normal is adopted.
        return currentUnit.Dot(anchorUnit) >= NormalCompatibilityThreshold ? anchorUnit : currentUnit;
    }
}
