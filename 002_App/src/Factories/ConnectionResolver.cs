/*
 * Snaps a changed segment onto nearby anchors in four passes of falling priority: end points,
 * host-face corners, host-face edges, then reference or projection planes. Resolve runs the passes
 * in that order and returns the first Placement marked resolved, otherwise an unresolved Placement
 * carrying the unchanged segment. Each pass filters anchors by kind and keeps the nearest
 * candidate inside a limit drawn from ProfileParameters. It then moves the segment there with
 * MoveTo and settles the normal through ResolveNormal. The passes are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Segments;
using Lormetra.Segments.Domain.ValueObjects;
using Model;

namespace Factories
{
    /// <summary>フレーム規格面上の点・アンカー投影を行うサービスの実装クラスです。</summary>
    public sealed class ConnectionResolver :
        Snapper
    {
        /// <summary>
        /// 互換性チェックのための法線閾値（0.99 ≒ 8.1度）。
        /// </summary>
        private const double NormalCompatibilityThreshold = 0.99;

        /// <summary>
        /// スコア同率チェック用の微小許容誤差（フィート）。
        /// </summary>
        private const double TieTolerance = 0.000001;

        /// <summary>
        /// 角アンカーのグループ化に用いる位置許容誤差（フィート）。
        /// </summary>
        private const double CornerPointToleranceFeet = 0.000001;

        /// <summary>
        /// 指示点を規格面へ投影し、確定点のみを返却します。
        /// </summary>
        /// <param name="segment">対象点。</param>
        /// <param name="dimensions">要素のサイズ/寸法。</param>
        /// <param name="anchors">候補アンカー。</param>
        /// <param name="options">投影オプション。</param>
        /// <param name="hostSegment">補助アンカー抽出オプション。</param>
        /// <returns>投影結果。</returns>
        public Placement Resolve(
            ChangedSegment segment,
            Lormetra.Segments.Domain.ValueObjects.Dimensions dimensions,
            System.Collections.Generic.IReadOnlyList<Anchor> anchors,
            System.Nullable<ProfileParameters> options = null,
            System.Nullable<Segment> hostSegment = null)
        {
            if (segment == null)
            {
                throw new System.ArgumentNullException(nameof(segment));
            }

            if (anchors == null)
            {
                throw new System.ArgumentNullException(nameof(anchors));
            }

            // Missing options fall back to the nominal parameters, and hostSegment is used only by
            // the corner pass.
            var resolvedOptions = options ?? ProfileParameters.Nominal;
            var pointPlacement = ConnectionResolver.TrySnapToPoint(segment, anchors, resolvedOptions);
            if (pointPlacement.IsResolved)
            {
                return pointPlacement;
            }

            var cornerPlacement = ConnectionResolver.TrySnapToCorner(segment, anchors, resolvedOptions, hostSegment);
            if (cornerPlacement.IsResolved)
            {
                return cornerPlacement;
            }

            var edgePlacement = ConnectionResolver.TrySnapToEdge(segment, dimensions, anchors, resolvedOptions);
            if (edgePlacement.IsResolved)
            {
                return edgePlacement;
            }

            var planePlacement = ConnectionResolver.TrySnapToPlane(segment, anchors, resolvedOptions);
            if (planePlacement.IsResolved)
            {
                return planePlacement;
            }

            // None of the four passes found a candidate, so the segment is returned unmoved and
            // unresolved.
            return new Placement(segment, false, null);
        }

        private static Placement TrySnapToPoint(
            ChangedSegment segment,
            System.Collections.Generic.IReadOnlyList<Anchor> anchors,
            ProfileParameters options)
        {
            Anchor? nearest = null;
            // Starting the search at Span means only End anchors strictly closer than Span are
            // taken; on equal distances the earlier anchor in the list is kept.
            double nearestDistance = options.Span;

            foreach (var anchor in anchors)
            {
                // Host-face corners are left to the sector-aware corner pass that runs after this one.
                if (anchor.Kind != CornerKind.End)
                {
                    continue;
                }

                var distance = segment.Point.DistanceTo(anchor.Position);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = anchor;
                }
            }

            if (!nearest.HasValue)
            {
                return new Placement(segment, false, null);
            }

            var selected = nearest.Value;
            var direction = selected.Kind == CornerKind.End ? selected.Direction : selected.Direction.Negate();
            var normal = ConnectionResolver.ResolveNormal(segment.Normal, selected.Normal);

            // The segment is moved onto the end point with the anchor's direction and the resolved
            // normal, and the placement records the anchor kind.
            return new Placement(segment.MoveTo(selected.Position, direction, normal), true, selected.Kind);
        }

        private static Placement TrySnapToCorner(
            ChangedSegment segment,
            System.Collections.Generic.IReadOnlyList<Anchor> anchors,
            ProfileParameters options,
            System.Nullable<Segment> hostSegment)
        {
            List<Anchor> corners = anchors.Where(anchor => anchor.Kind == CornerKind.HostFaceCorner).ToList();
            if (corners.Count == 0)
            {
                return new Placement(segment, false, null);
            }

            // Corners at the same location are grouped first, so that each location is scored once
            // and SelectBestSector picks among the anchors sharing it.
            List<List<Anchor>> groups = GroupByPosition(corners);
            Anchor? best = null;
            double bestDistance = double.MaxValue;

            foreach (List<Anchor> group in groups)
            {
                // Each group is represented by its first anchor's position.
                var cornerPoint = group[0].Position;

                // Locations outside the sector reach for the current options and host segment are
                // skipped.
                if (!GeometryMath.IsWithinSectorReach(segment.Point, cornerPoint, options, hostSegment))
                {
                    continue;
                }

                var distance = GeometryMath.DistanceToSector(segment.Point, cornerPoint, options, hostSegment);

                // Anything worse than the current best by more than TieTolerance is skipped before
                // a candidate anchor is picked from the group.
                if (distance > bestDistance + ConnectionResolver.TieTolerance)
                {
                    continue;
                }

                var candidate = GeometryMath.SelectBestSector(cornerPoint, segment.Point, segment.Normal, group, hostSegment, options.Gap, segment.Direction);

                // A strictly nearer location replaces the best outright.
                if (distance < bestDistance - ConnectionResolver.TieTolerance)
                {
                    bestDistance = distance;
                    best = candidate;
                    continue;
                }

                // Distances within TieTolerance count as a tie; for example 0.5 and 0.5000005
                // differ by 5e-7. The tie goes to the candidate whose direction has a larger
                // CosineAlongAxis by more than TieTolerance, and bestDistance stays unchanged.
                if (Math.Abs(distance - bestDistance) <= ConnectionResolver.TieTolerance && best.HasValue)
                {
                    var candidateCosine = GeometryMath.CosineAlongAxis(cornerPoint, segment.Point, segment.Normal, candidate.Direction);
                    var bestCosine = GeometryMath.CosineAlongAxis(cornerPoint, segment.Point, segment.Normal, best.Value.Direction);
                    if (candidateCosine > bestCosine + ConnectionResolver.TieTolerance)
                    {
                        best = candidate;
                    }

                    continue;
                }

                if (Math.Abs(distance - bestDistance) <= ConnectionResolver.TieTolerance &&
                    !best.HasValue)
                {
                    bestDistance = distance;
                    best = candidate;
                }
            }

            if (!best.HasValue)
            {
                return new Placement(segment, false, null);
            }

            var selected = best.Value;
            // Unlike the point pass, the corner and edge passes normalize the anchor direction
            // before moving.
            var direction = selected.Direction.Normalize();
            var normal = ConnectionResolver.ResolveNormal(segment.Normal, selected.Normal);

            return new Placement(segment.MoveTo(selected.Position, direction, normal), true, selected.Kind);
        }

        private static List<List<Anchor>> GroupByPosition(
            System.Collections.Generic.IReadOnlyList<Anchor> anchors)
        {
            var groups = new List<List<Anchor>>();

            foreach (var current in anchors)
            {
                var anchor = current;

                // A new anchor joins the first group whose first member lies within
                // CornerPointToleranceFeet; because only that first member is compared, the
                // grouping depends on input order.
                var group = groups.FirstOrDefault(existing => existing[0].Position.DistanceTo(anchor.Position) <= ConnectionResolver.CornerPointToleranceFeet);

                if (group == null)
                {
                    group = new List<Anchor>();
                    groups.Add(group);
                }

                group.Add(anchor);
            }

            return groups;
        }

        private static Placement TrySnapToEdge(
            ChangedSegment segment,
            Lormetra.Segments.Domain.ValueObjects.Dimensions dimensions,
            System.Collections.Generic.IReadOnlyList<Anchor> anchors,
            ProfileParameters options)
        {
            Anchor? nearest = null;
            Lormetra.Segments.Domain.ValueObjects.Point3D snapPoint = default;

            var nearestDistance = options.Reach;
            var nearestSnapDistance = double.MaxValue;

            foreach (var anchor in anchors)
            {
                // Only host-face edge-mid and end anchors are considered, and only if their
                // direction lies within options.Gap of the segment direction.
                if (anchor.Kind != CornerKind.HostFaceEdgeMid && anchor.Kind != CornerKind.HostFaceEnd)
                {
                    continue;
                }

                if (!GeometryMath.IsWithinAngleTolerance(segment.Direction, anchor.Direction, options.Gap))
                {
                    continue;
                }

                // Edge distance is measured to the closest point on the finite edge from EdgeStart
                // to EdgeEnd.
                var edgePoint = GeometryMath.ClosestPointOnSegment(segment.Point, anchor.EdgeStart, anchor.EdgeEnd);
                var edgeDistance = segment.Point.DistanceTo(edgePoint);
                var candidatePoint = ConnectionResolver.ProjectOntoEdge(segment, dimensions, anchor, edgePoint);
                var candidateDistance = segment.Point.DistanceTo(candidatePoint);

                // A nearer edge below Reach wins outright, and edges within TieTolerance of the
                // current best are decided by the distance to the projected snap point. While
                // nothing is chosen, the current best is Reach itself, so an edge lying within
                // TieTolerance of Reach can also be taken.
                if (edgeDistance < nearestDistance ||
                    (Math.Abs(edgeDistance - nearestDistance) <= ConnectionResolver.TieTolerance &&
                    candidateDistance < nearestSnapDistance))
                {
                    nearestDistance = edgeDistance;
                    nearest = anchor;
                    snapPoint = candidatePoint;
                    nearestSnapDistance = candidateDistance;
                }
            }

            if (!nearest.HasValue)
            {
                return new Placement(segment, false, null);
            }

            var selected = nearest.Value;
            var direction = selected.Direction.Normalize();
            var normal = ConnectionResolver.ResolveNormal(segment.Normal, selected.Normal);
            // The segment moves to the projected snap point, not to the raw closest edge point.
            return new Placement(segment.MoveTo(snapPoint, direction, normal), true, selected.Kind);
        }

        private static Lormetra.Segments.Domain.ValueObjects.Point3D ProjectOntoEdge(
            ChangedSegment segment,
            Lormetra.Segments.Domain.ValueObjects.Dimensions dimensions,
            Anchor anchor,
            Lormetra.Segments.Domain.ValueObjects.Point3D edgePoint)
        {
            var direction = anchor.Direction.Normalize();
            // The closest edge point is projected onto the anchor direction from Origin, and that
            // offset is reapplied from BasePoint; for example an offset of 2 gives BasePoint plus
            // 2 times the direction.
            var offset = anchor.Origin.VectorTo(edgePoint).Dot(direction);
            var forwardPoint = anchor.BasePoint.Translate(direction.Scale(offset));

            // The alternative lies one dimensions.Length back along the direction; with length 3
            // that is BasePoint minus 1 times the direction. Whichever point is nearer to the
            // segment point is returned, with the forward point winning ties.
            var backwardPoint = forwardPoint.Translate(direction.Scale(-dimensions.Length));
            var forwardDistance = segment.Point.DistanceTo(forwardPoint);
            var backwardDistance = segment.Point.DistanceTo(backwardPoint);
            return backwardDistance < forwardDistance ? backwardPoint : forwardPoint;
        }

        private static Placement TrySnapToPlane(
            ChangedSegment segment,
            System.Collections.Generic.IReadOnlyList<Anchor> anchors,
            ProfileParameters options)
        {
            Anchor? nearest = null;
            Lormetra.Segments.Domain.ValueObjects.Point3D snapPoint = default;
            Lormetra.Segments.Domain.ValueObjects.Vector3D snapDirection = default;

            var nearestDistance = options.Reach;
            var nearestSnapDistance = double.MaxValue;

            foreach (var anchor in anchors)
            {
                if (anchor.Kind != CornerKind.RefPlane && anchor.Kind != CornerKind.ProjectionPlane)
                {
                    continue;
                }

                var planePoint = GeometryMath.ClosestPointOnSegment(segment.Point, anchor.EdgeStart, anchor.EdgeEnd);
                var planeDistance = segment.Point.DistanceTo(planePoint);
                // The snap point is the plane point itself, so the tie-break distance equals the
                // plane distance, and a plane within the tie band replaces the current one only
                // when it is strictly nearer.
                var candidatePoint = planePoint;
                var candidateDirection = ConnectionResolver.ResolveFacingDirection(segment, anchor, planePoint);
                var candidateDistance = segment.Point.DistanceTo(candidatePoint);

                if (planeDistance < nearestDistance ||
                    (Math.Abs(planeDistance - nearestDistance) <= ConnectionResolver.TieTolerance &&
                    candidateDistance < nearestSnapDistance))
                {
                    nearestDistance = planeDistance;
                    nearest = anchor;
                    snapPoint = candidatePoint;
                    snapDirection = candidateDirection;
                    nearestSnapDistance = candidateDistance;
                }
            }

            if (!nearest.HasValue)
            {
                return new Placement(segment, false, null);
            }

            var selected = nearest.Value;
            // Plane snaps use the facing direction worked out for the winning plane rather than
            // the anchor direction.
            var normal = ConnectionResolver.ResolveNormal(segment.Normal, selected.Normal);
            return new Placement(segment.MoveTo(snapPoint, snapDirection, normal), true, selected.Kind);
        }

        private static Lormetra.Segments.Domain.ValueObjects.Vector3D ResolveFacingDirection(
            ChangedSegment segment,
            Anchor anchor,
            Lormetra.Segments.Domain.ValueObjects.Point3D point)
        {
            var basis = GeometryMath.BasisNormal(anchor.Direction, anchor.Normal);
            var toSegment = point.VectorTo(segment.Point);
            // The basis from the anchor's direction and normal is turned to point from the plane
            // toward the segment point; a point exactly on the plane keeps the basis as is.
            var facing = toSegment.Dot(basis) >= 0d ? basis : basis.Negate();
            return facing;
        }

        private static Lormetra.Segments.Domain.ValueObjects.Vector3D ResolveNormal(
            Lormetra.Segments.Domain.ValueObjects.Vector3D currentNormal,
            Lormetra.Segments.Domain.ValueObjects.Vector3D anchorNormal)
        {
            var current = currentNormal.Normalize();
            var candidate = anchorNormal.Normalize();
            // Both normals are unit length, so the dot is a cosine. The anchor normal is adopted
            // when that cosine is at least 0.99, for example 0.995. Otherwise the current normal
            // is kept, for example at 0.9 or when the anchor normal points the opposite way.
            var resolved = current.Dot(candidate) >= NormalCompatibilityThreshold ? candidate : current;
            return resolved;
        }
    }
}
