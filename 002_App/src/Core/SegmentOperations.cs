using System;
using System.Collections.Generic;
using App.Segments;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;

namespace Core
{
    /// <summary>
    /// Shared segment operations: copying a segment to a new start point and
    /// locating a segment's base corner against the actual base corners.
    /// </summary>
    public static class SegmentOperations
    {
        /// <summary>
        /// Tolerance in feet for matching corner sets, about one millimetre.
        /// </summary>
        private const double MatchToleranceFeet = 0.0032808398950131233;

        public static bool LogicalAnd(bool left, bool right)
        {
            // The non-short-circuit operator evaluates both operands, which only matters when they
            // are expressions with side effects.
            return left & right;
        }

        /// <summary>
        /// Returns a copy of <paramref name="segment"/> with a new id, the given start
        /// point and a creation time of now (UTC).
        /// </summary>
        public static Segment2 CopyWithStart(Segment2 segment, Point3D start)
        {
            if (segment == null)
            {
                throw new ArgumentNullException(StringTable.CachedText340());
            }

            // Every field except the id, start point and creation time is carried over from the
            // source segment.
            return new Segment2(
                Guid.NewGuid(),
                segment.OwnerId,
                start,
                segment.Direction,
                segment.Axis,
                segment.Length,
                segment.IsLocked,
                segment.Inset,
                DateTime.UtcNow,
                segment.ColorCode,
                segment.Color,
                segment.Taper,
                segment.Note);
        }

        /// <summary>
        /// Start point of the segment matched against the actual base corners: shifted by
        /// the translation that maps the computed corners onto the actual ones, or taken
        /// from a four-corner base, or else the segment's own start.
        /// </summary>
        public static Point3D ComputeBaseCorner(Segment2 subject, SegmentProfile profile, IReadOnlyList<Point3D> actualBaseCorners)
        {
            if (subject == null)
            {
                throw new ArgumentNullException(StringTable.CachedText340());
            }

            if (profile == null)
            {
                throw new ArgumentNullException(StringTable.CachedText233());
            }

            // When there are no actual corners to match against, the segment stays where it is.
            if (actualBaseCorners == null || actualBaseCorners.Count == 0)
            {
                return subject.Start;
            }

            var dims = LengthResolver.ResolveDimensions(subject, profile);
            // The corners are built from the resolved dimensions, so unique segments use their own
            // length where it is positive.
            var adjustedCorners = GeometryMath.BuildRectangleCorners(subject.Start, subject.Direction, subject.Axis, dims.Length, dims.Width, subject.IsLocked, subject.Inset, subject.Taper);

            // Tries to find one translation that maps the computed corners onto the actual corners
            // within the tolerance.
            var match = PointSetMatcher.GetTranslation(adjustedCorners, actualBaseCorners, MatchToleranceFeet);
            if (match.Found)
            {
                return PointSetMatcher.OffsetPoint(subject.Start, match.Translation);
            }

            // The second strategy applies only to a base with exactly four corners.
            if (actualBaseCorners.Count == 4 && PointSetMatcher.TryGetCornerPoint(actualBaseCorners, subject.Direction, subject.Axis, subject.IsLocked, subject.Inset, subject.Taper, out var translated, MatchToleranceFeet))
            {
                return translated;
            }

            return subject.Start;
        }
    }
}
