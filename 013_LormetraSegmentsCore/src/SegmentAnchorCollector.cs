/*
 * Turns placed segments into snap anchors, six for each segment whose definition resolves: start,
 * end, two width-side anchors and two length-side anchors. For each segment the definition is
 * looked up through the caller's delegate and cached by id. SegmentEffectiveLength supplies the
 * effective length and width, and SegmentFootprint builds the corners from which most anchor
 * points are taken. A segment whose definition resolves to null adds nothing. The output follows
 * input order, with the six kinds in a fixed order for each segment.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core
{
    /// <summary>
    /// Builds snap anchors for stored segments: starts/ends, <see cref="SnapAnchorKind.SideWidthStart"/>
    /// / <see cref="SnapAnchorKind.SideWidthEnd"/> along the width axis
    /// (start→end) and <see cref="SnapAnchorKind.SideLengthStart"/> /
    /// <see cref="SnapAnchorKind.SideLengthEnd"/> along the length axis.
    /// </summary>
    public static class SegmentAnchorCollector
    {
        /// <summary>
        /// Null arguments throw, and an empty input gives an empty list.
        /// </summary>
        public static IReadOnlyList<SegmentSnapAnchor> Collect(
            IReadOnlyList<Segment> instances,
            Func<Guid, SegmentDefinition?> resolveDefinition)
        {
            if (instances == null) throw new ArgumentNullException(nameof(instances));
            if (resolveDefinition == null) throw new ArgumentNullException(nameof(resolveDefinition));

            var list = new List<SegmentSnapAnchor>();
            // The same definition backs many segments; resolve each one once.
            var definitions = new Dictionary<Guid, SegmentDefinition>();
            foreach (var segment in instances)
            {
                // Only resolved definitions are cached, so an id that resolves to null is passed
                // to the delegate again for every segment that carries it.
                if (!definitions.TryGetValue(segment.DefinitionId, out var definition))
                {
                    definition = resolveDefinition(segment.DefinitionId);
                    if (definition == null)
                    {
                        continue;
                    }

                    definitions[segment.DefinitionId] = definition;
                }

                // The axes are normalized so that scaling them by the footprint sizes gives true
                // distances.
                var lengthAxis = segment.Direction.Normalize();
                var normalAxis = segment.Normal.Normalize();
                var footprint = SegmentEffectiveLength.ResolveDimensions(segment, definition);
                var lengthFeet = footprint.Length;
                var widthFeet = footprint.Width;
                // With mirrored width the width axis is negated. For a 2 ft wide mirrored segment,
                // the width-side target points then lie 2 ft on the opposite side from the
                // unmirrored case.
                var mirrorSign = segment.IsWidthMirrored ? -1.0 : 1.0;
                var widthAxis = SegmentFootprint.GetWidthDirection(lengthAxis, normalAxis)
                    .Scale(mirrorSign);
                // Overlap and SideOffset go only into the corners. Any shift they cause moves End
                // and the side anchors, but not Start, which uses the raw StartPoint.
                var corners = SegmentFootprint.BuildCorners(
                    segment.StartPoint,
                    lengthAxis,
                    normalAxis,
                    lengthFeet,
                    widthFeet,
                    segment.IsWidthMirrored,
                    segment.Overlap,
                    segment.SideOffset);
                var start = segment.StartPoint;
                var end = corners[1];

                // Start repeats the start point in every point slot. Each later anchor also places
                // start in the fourth slot.
                list.Add(new SegmentSnapAnchor(
                    SnapAnchorKind.Start,
                    start,
                    start,
                    start,
                    start,
                    start,
                    lengthAxis,
                    normalAxis));

                list.Add(new SegmentSnapAnchor(
                    SnapAnchorKind.End,
                    end,
                    end,
                    end,
                    start,
                    end,
                    lengthAxis,
                    normalAxis));

                // SideWidth* cut across the width axis (start corner → end corner)
                list.Add(new SegmentSnapAnchor(
                    SnapAnchorKind.SideWidthStart,
                    corners[0],
                    corners[0],
                    corners[3],
                    start,
                    start.Translate(widthAxis.Scale(widthFeet)),
                    lengthAxis,
                    normalAxis));

                // The last point is the end corner moved the full width along the signed width
                // axis, mirroring what SideWidthStart does from the start point.
                list.Add(new SegmentSnapAnchor(
                    SnapAnchorKind.SideWidthEnd,
                    corners[1],
                    corners[1],
                    corners[2],
                    start,
                    end.Translate(widthAxis.Scale(widthFeet)),
                    lengthAxis,
                    normalAxis));

                // SideLength* sit at the midpoints of the edges along the length axis
                var sideLengthStartMid = MidPoint(corners[0], corners[1]);
                // The edge from corners[3] to corners[2] lies opposite the edge from corners[0] to
                // corners[1] across the width.
                var sideLengthEndMid = MidPoint(corners[3], corners[2]);

                list.Add(new SegmentSnapAnchor(
                    SnapAnchorKind.SideLengthStart,
                    sideLengthStartMid,
                    corners[0],
                    corners[1],
                    start,
                    sideLengthStartMid,
                    lengthAxis,
                    normalAxis));

                list.Add(new SegmentSnapAnchor(
                    SnapAnchorKind.SideLengthEnd,
                    sideLengthEndMid,
                    corners[3],
                    corners[2],
                    start,
                    sideLengthEndMid,
                    lengthAxis,
                    normalAxis));
            }

            return list;
        }

        /// <summary>
        /// Takes the componentwise average. For (0,0,0) and (4,2,0) it returns (2,1,0).
        /// </summary>
        private static Point3D MidPoint(Point3D a, Point3D b) =>
            new((a.X + b.X) / 2.0, (a.Y + b.Y) / 2.0, (a.Z + b.Z) / 2.0);
    }
}
