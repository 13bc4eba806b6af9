/*
 * Converts segments into dimensioning anchors, six per segment. It resolves each segment's profile
 * through the supplied callback, caching results by owner id. It takes length and width from
 * LengthResolver and the rectangle corners from GeometryMath. Segments whose profile cannot be
 * resolved produce no anchors. The output order is segment order, with the same anchor kind order
 * inside each segment.
 */
using System;
using System.Collections.Generic;
using App.Segments;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
namespace Core
{
    public static class AuthoringDimensioningBatchBuilder
    {
        /// <summary>
        /// Throws ArgumentNullException for a null list or callback. Returns an empty list for an
        /// empty input.
        /// </summary>
        public static IReadOnlyList<Anchor> BuildSegments(
            IReadOnlyList<Segment2> segments,
            Func<Guid, SegmentProfile> resolveDefinition)
        {
            if (segments == null)
            {
                throw new ArgumentNullException(nameof(segments));
            }

            if (resolveDefinition == null)
            {
                throw new ArgumentNullException(nameof(resolveDefinition));
            }

            var result = new List<Anchor>();
            // Per-call cache, so the callback runs at most once per owner id whose profile
            // resolves to non-null.
            var definitionsById = new Dictionary<Guid, SegmentProfile>();

            foreach (var segment in segments)
            {
                SegmentProfile definition;
                // A null result is not cached, so a later segment with the same owner id calls the
                // callback again.
                if (!definitionsById.TryGetValue(segment.OwnerId, out definition))
                {
                    definition = resolveDefinition(segment.OwnerId);
                    // An unresolvable owner skips the segment entirely rather than emitting
                    // partial anchors.
                    if (definition == null)
                    {
                        continue;
                    }

                    // Cache only after the null check, so the dictionary holds non-null profiles
                    // only.
                    definitionsById[segment.OwnerId] = definition;
                }

                var direction = segment.Direction.Normalize();
                var normal = segment.Axis.Normalize();
                var dimensions = LengthResolver.ResolveDimensions(segment, definition);
                var length = dimensions.Length;
                var width = dimensions.Width;
                // A locked segment flips the up vector, so the offset points used by the width
                // anchors fall on the opposite side of the basis normal.
                var heightMultiplier = segment.IsLocked ? -1d : 1d;
                var up = GeometryMath.BasisNormal(direction, normal).Scale(heightMultiplier);
                var corners = GeometryMath.BuildRectangleCorners(
                    segment.Start,
                    direction,
                    normal,
                    length,
                    width,
                    segment.IsLocked,
                    segment.Inset,
                    segment.Taper);
                var start = segment.Start;
                // The End anchor uses the second corner returned by BuildRectangleCorners, not a
                // point computed from start plus length.
                var end = corners[1];
                // Offset of the start and end points along the up vector, scaled by the resolved
                // width; for example, width 2 moves each point by up times 2.
                var startPlus = start.Translate(up.Scale(width));
                var endPlus = end.Translate(up.Scale(width));

                // Anchors are appended in the fixed order Start, End, SideWidthStart,
                // SideWidthEnd, SideLengthStart, SideLengthEnd, so a segment's anchors occupy six
                // consecutive entries.
                result.Add(new Anchor(
                    CornerKind.Start,
                    start,
                    start,
                    start,
                    start,
                    start,
                    direction,
                    normal));
                result.Add(new Anchor(
                    CornerKind.End,
                    end,
                    end,
                    end,
                    start,
                    end,
                    direction,
                    normal));
                result.Add(new Anchor(
                    CornerKind.SideWidthStart,
                    corners[0],
                    corners[0],
                    corners[3],
                    start,
                    startPlus,
                    direction,
                    normal));
                result.Add(new Anchor(
                    CornerKind.SideWidthEnd,
                    corners[1],
                    corners[1],
                    corners[2],
                    start,
                    endPlus,
                    direction,
                    normal));

                // The length-side anchors sit midway along the edges from corners 0 to 1 and from
                // corners 3 to 2.
                var sideLengthStart = CreateMidpoint(corners[0], corners[1]);
                var sideLengthEnd = CreateMidpoint(corners[3], corners[2]);
                result.Add(new Anchor(
                    CornerKind.SideLengthStart,
                    sideLengthStart,
                    corners[0],
                    corners[1],
                    start,
                    sideLengthStart,
                    direction,
                    normal));
                result.Add(new Anchor(
                    CornerKind.SideLengthEnd,
                    sideLengthEnd,
                    corners[3],
                    corners[2],
                    start,
                    sideLengthEnd,
                    direction,
                    normal));
            }

            return result;
        }

        /// <summary>
        /// Averages each coordinate; for example, (0,0,0) and (4,2,0) give (2,1,0).
        /// </summary>
        private static Point3D CreateMidpoint(Point3D left, Point3D right)
        {
            return new Point3D(
                (left.X + right.X) / 2.0,
                (left.Y + right.Y) / 2.0,
                (left.Z + right.Z) / 2.0);
        }
    }
}
