/*
 * Decides whether a placement snap should use the dense host-corner snap options. ForPlacement
 * gathers host-face-corner anchors lying on the context's reference edge and merges those that
 * coincide. It switches to SnapOptions.DenseHostCorners when any two remaining corners are within
 * DenseCornerSpacingFeet of each other. Missing context or anchors, or fewer than two distinct
 * corners, yield SnapOptions.Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core
{
    /// <summary>
    /// Pure adapter: maps a host-edge snap into <see cref="SnapOptions.DenseHostCorners"/> when two or
    /// more distinct host-face corners are close together on the reference edge. Single-corner edges
    /// keep the normal (non-dense) zones.
    /// </summary>
    public static class SnapOptionsAdapter
    {
        /// <summary>
        /// Returns dense corner options when the reference edge has at least two distinct
        /// <see cref="SnapAnchorKind.HostFaceCorner"/> points; otherwise <see cref="SnapOptions.Default"/>.
        /// </summary>
        public static SnapOptions ForPlacement(
            IReadOnlyList<SegmentSnapAnchor>? planeAnchors,
            SnapPlacementContext? context)
        {
            if (context is null || planeAnchors is null || planeAnchors.Count == 0)
                return SnapOptions.Default;

            // The density check always uses the Default thresholds.
            return HasDenseHostCornersOnEdge(planeAnchors, context.Value, SnapOptions.Default)
                ? SnapOptions.DenseHostCorners
                : SnapOptions.Default;
        }

        public static bool HasDenseHostCornersOnEdge(
            IReadOnlyList<SegmentSnapAnchor> planeAnchors,
            SnapPlacementContext context,
            SnapOptions options)
        {
            var corners = DistinctHostEdgeCorners(planeAnchors, context, options);
            // A single corner cannot be dense, and the pair loop below needs at least two corners.
            if (corners.Count < 2)
                return false;

            var minSpacing = options.DenseCornerSpacingFeet;
            // Compares each pair once and stops at the first pair within the spacing.
            for (var i = 0; i < corners.Count; i++)
            {
                for (var j = i + 1; j < corners.Count; j++)
                {
                    if (corners[i].DistanceTo(corners[j]) <= minSpacing)
                        return true;
                }
            }

            return false;
        }

        private static List<Point3D> DistinctHostEdgeCorners(
            IReadOnlyList<SegmentSnapAnchor> anchors,
            SnapPlacementContext context,
            SnapOptions options)
        {
            var distinct = new List<Point3D>();
            // Edge proximity uses the looser of the plane and host-corner tolerances, so a corner
            // slightly off the edge still counts.
            var tolerance = Math.Max(options.PlaneToleranceFeet, options.HostCornerToleranceFeet);

            foreach (var anchor in anchors)
            {
                if (anchor.Kind != SnapAnchorKind.HostFaceCorner)
                    continue;

                if (SegmentFootprint.DistancePointToSegment(
                        anchor.Point,
                        context.ReferenceEdgeStart,
                        context.ReferenceEdgeEnd) > tolerance)
                {
                    continue;
                }

                // An anchor within PlaneToleranceFeet of a kept corner is a duplicate of it; only
                // the first one seen is kept.
                if (distinct.Any(p => p.DistanceTo(anchor.Point) <= options.PlaneToleranceFeet))
                    continue;

                distinct.Add(anchor.Point);
            }

            return distinct;
        }
    }
}
