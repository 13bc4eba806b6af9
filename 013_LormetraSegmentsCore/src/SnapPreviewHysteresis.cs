/*
 * Steadies the live snap preview across successive cursor updates by remembering the last adopted
 * snap and the cursor distance at which it was captured. Apply keeps the held snap when a new raw
 * snap points at a different target that has not earned a switch. It also keeps it when the
 * cursor, with no raw snap, stays within release range. Release distances are the snap tolerances
 * scaled by ReleaseMultiplier, wider for host-face corners. A competing target must beat the
 * captured distance by SwitchMarginFeet. State carries over between calls.
 */
using System;
using Lormetra.Segments.Core.Abstractions;

namespace Lormetra.Segments.Core
{
    /// <summary>
    /// Pure preview stabilizer: once a point-anchor snap is captured, keep that result while
    /// the cursor stays within <see cref="SnapOptions.EndpointToleranceFeet"/> of the snapped
    /// endpoint, and require a clear raw win before switching to another corner/endpoint.
    /// </summary>
    public sealed class SnapPreviewHysteresis
    {
        /// <summary>
        /// A dot product of unit directions at or above this, within about 2.6 degrees, counts as
        /// the same direction.
        /// </summary>
        private const double DirectionDotTolerance = 0.999;
        /// <summary>
        /// Start points closer than this are treated as the same snap point.
        /// </summary>
        private const double PointToleranceFeet = 1e-6;

        /// <summary>
        /// The snap most recently adopted from a raw result, or null when nothing is held.
        /// </summary>
        private SnapPlacementResult? _lastSnapped;

        /// <summary>
        /// candidate is the unsnapped request under the cursor and raw is this update's snap
        /// result. The value returned is either raw or the held earlier snap.
        /// </summary>
        public SnapPlacementResult Apply(
            SnapPlacementResult raw,
            SegmentCreationRequest candidate,
            SnapOptions options,
            SnapPlacementContext? context = null)
        {
            if (raw.DidSnap)
            {
                var rawStartDistance = candidate.StartPoint.DistanceTo(raw.Request.StartPoint);

                // A held snap survives a different raw target unless ShouldReleaseLastSnapped
                // allows the switch. A raw result with the same target simply replaces the held
                // one.
                if (_lastSnapped is { DidSnap: true } last
                    && !SameSnapTarget(last, raw)
                    && !ShouldReleaseLastSnapped(candidate, last, raw, rawStartDistance, options, context))
                {
                    return last;
                }

                _lastSnapped = raw;
                // Recorded only when a snap is adopted, so later switch tests compare against the
                // capture distance and not the latest one.
                _lastRawDistance = rawStartDistance;
                return raw;
            }

            // No raw snap in this update: the held snap is kept while the cursor is near enough,
            // otherwise all state is cleared.
            if (_lastSnapped is { DidSnap: true } previous && StaySnapped(candidate, previous, options, context))
                return previous;

            _lastSnapped = null;
            _lastRawDistance = double.MaxValue;
            return raw;
        }

        private static bool StaySnapped(
            SegmentCreationRequest candidate,
            SnapPlacementResult last,
            SnapOptions options,
            SnapPlacementContext? context)
        {
            // Host-face corners release at the wider of the corner tolerance and the corner
            // approach distance. When a context is given, they also stay held inside the corner
            // capture zone.
            if (last.MatchedKind.GetValueOrDefault() == SnapAnchorKind.HostFaceCorner)
            {
                var release = Math.Max(
                    options.HostCornerToleranceFeet * options.ReleaseMultiplier,
                    options.CornerApproachFeet * options.ReleaseMultiplier);
                if (candidate.StartPoint.DistanceTo(last.Request.StartPoint) <= release)
                    return true;

                return context is not null
                    && SegmentFootprint.IsInHostCornerCaptureZone(
                        candidate.StartPoint,
                        last.Request.StartPoint,
                        options,
                        context);
            }

            // Example: an endpoint tolerance of 0.05 ft with a multiplier of 2 keeps the snap
            // until the cursor is more than 0.1 ft from the snapped start.
            var tolerance = options.EndpointToleranceFeet * options.ReleaseMultiplier;
            return candidate.StartPoint.DistanceTo(last.Request.StartPoint) <= tolerance;
        }

        private bool ShouldReleaseLastSnapped(
            SegmentCreationRequest candidate,
            SnapPlacementResult last,
            SnapPlacementResult raw,
            double rawStartDistance,
            SnapOptions options,
            SnapPlacementContext? context)
        {
            var releaseTolerance = last.MatchedKind.GetValueOrDefault() == SnapAnchorKind.HostFaceCorner
                ? Math.Max(
                    options.HostCornerToleranceFeet * options.ReleaseMultiplier,
                    options.CornerApproachFeet * options.ReleaseMultiplier)
                : options.EndpointToleranceFeet * options.ReleaseMultiplier;

            // Once the user clearly moved toward a different snap target, let the live snap move too.
            var corralReleaseTolerance = Math.Max(
                options.HostCornerToleranceFeet * options.ReleaseMultiplier,
                options.CornerApproachFeet * options.ReleaseMultiplier);
            // Past the release distance for the held kind, the cursor has left the old target, so
            // the new snap is taken.
            if (candidate.StartPoint.DistanceTo(last.Request.StartPoint) > releaseTolerance)
                return true;

            if (DifferentHostCorners(last, raw))
            {
                // Moving between two distinct host corners: switch once the cursor is clearly past
                // the corner release, otherwise require a clear raw win.
                if (candidate.StartPoint.DistanceTo(last.Request.StartPoint) > corralReleaseTolerance)
                    return true;

                // Example: a corner captured at 0.05 ft with a 0.02 ft margin yields to a raw
                // corner at 0.02 ft (0.04 < 0.05), but not to one at 0.04 ft.
                return rawStartDistance + options.SwitchMarginFeet < _lastRawDistance;
            }

            if (SameHostCornerDifferentSector(last, raw))
            {
                // Acute/obtuse sector choice at the same corner: keep a reference-edge direction
                // over an off-edge one, otherwise let the sector test decide.
                if (context is not null)
                {
                    var ctx = context.Value;
                    var lastOnEdge = SegmentFootprint.IsReferenceEdgeDirection(
                        last.Request.Direction, ctx, options.MaxSideAngleDegrees);
                    var rawOnEdge = SegmentFootprint.IsReferenceEdgeDirection(
                        raw.Request.Direction, ctx, options.MaxSideAngleDegrees);
                    if (lastOnEdge && !rawOnEdge)
                        return false;
                }

                return SegmentFootprint.ShouldSwitchHostCornerDirection(
                    last.Request.StartPoint,
                    candidate.StartPoint,
                    candidate.Normal,
                    last.Request.Direction,
                    raw.Request.Direction,
                    options.CornerSectorDeadZoneDegrees);
            }

            // Any other change of target within release range needs the same margin win.
            return rawStartDistance + options.SwitchMarginFeet < _lastRawDistance;
        }

        private static bool DifferentHostCorners(SnapPlacementResult a, SnapPlacementResult b)
        {
            if (a.MatchedKind.GetValueOrDefault() != SnapAnchorKind.HostFaceCorner
                || b.MatchedKind.GetValueOrDefault() != SnapAnchorKind.HostFaceCorner)
            {
                return false;
            }

            // Both results must be host-face corners whose start points are more than
            // PointToleranceFeet apart.
            return a.Request.StartPoint.DistanceTo(b.Request.StartPoint) > PointToleranceFeet;
        }

        private static bool SameHostCornerDifferentSector(SnapPlacementResult a, SnapPlacementResult b)
        {
            if (a.MatchedKind.GetValueOrDefault() != SnapAnchorKind.HostFaceCorner
                || b.MatchedKind.GetValueOrDefault() != SnapAnchorKind.HostFaceCorner)
            {
                return false;
            }

            if (a.Request.StartPoint.DistanceTo(b.Request.StartPoint) > PointToleranceFeet)
                return false;

            var da = a.Request.Direction.Normalize();
            var db = b.Request.Direction.Normalize();
            // The same corner point with directions more than about 2.6 degrees apart means a
            // different sector was chosen.
            return da.Dot(db) < DirectionDotTolerance;
        }

        /// <summary>
        /// Same kind, same start point and nearly parallel direction; a null MatchedKind on both
        /// sides also compares equal.
        /// </summary>
        private static bool SameSnapTarget(SnapPlacementResult a, SnapPlacementResult b) =>
            a.MatchedKind == b.MatchedKind
            && a.Request.StartPoint.DistanceTo(b.Request.StartPoint) <= PointToleranceFeet
            && a.Request.Direction.Normalize().Dot(b.Request.Direction.Normalize())
                >= DirectionDotTolerance;

        /// <summary>
        /// double.MaxValue means no capture distance is held; it is reset together with
        /// _lastSnapped.
        /// </summary>
        private double _lastRawDistance = double.MaxValue;
    }
}
