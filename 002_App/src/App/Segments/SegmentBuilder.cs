/*
 * Turns a frame into a final placement by merging both anchor lists, filtering them against the
 * frame with nominal parameters, and snapping. It then applies an edge fallback, hysteresis, and
 * inset and taper adjustments, in that order, each one feeding the next.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;
using Model;

namespace App.Segments
{
    public static class SegmentBuilder
    {
        private const double Tolerance = 1e-09;

        public static Placement BuildSegment(
            ChangedSegment frame,
            Dimensions dimensions,
            IReadOnlyList<Anchor> fragments,
            IReadOnlyList<Anchor> extraFragments,
            Snapper snapper,
            HysteresisBand hysteresis,
            double inset,
            double taper,
            Segment? edge)
        {
            IReadOnlyList<Anchor> anchors = SegmentFactory.ConcatenateFragments(fragments, extraFragments);
            IReadOnlyList<Anchor> candidates = CandidateFilter.FilterCandidates(
                anchors,
                frame.Start,
                frame.Direction,
                ProfileParameters.Nominal);
            // Merge options depend on the filtered candidates, so they can only be resolved after
            // filtering, which runs with nominal parameters.
            ProfileParameters parameters = MergeOptionsResolver.ResolveMergeOptions(candidates, edge);

            Placement placement = snapper.Snap(frame, dimensions, candidates, parameters, edge);

            // The fallback runs only when the snapper failed and an edge exists, and its result is
            // marked unsnapped with no corner.
            if (!placement.IsSnapped && edge.HasValue)
            {
                ChangedSegment snapped = EdgeSnapping.SnapEndToEdge(frame, edge.Value, candidates, parameters);
                placement = new Placement(snapped, false, null);
            }

            Placement banded = hysteresis.Apply(placement, frame, parameters, edge);

            return ApplyInsetAndTaper(banded, inset, taper);
        }

        private static Placement ApplyInsetAndTaper(Placement placement, double inset, double taper)
        {
            ChangedSegment original = placement.Frame;
            ChangedSegment adjusted = original;

            // An adjuster runs only when the value differs by at least 1e-9. For example, a
            // current inset of 2.0 and a requested 2.0000000001 differ by 1e-10, so nothing
            // changes.
            if (Math.Abs(adjusted.Inset - inset) >= Tolerance)
            {
                adjusted = InsetAdjuster.Apply(adjusted, inset);
            }

            if (Math.Abs(adjusted.Taper - taper) >= Tolerance)
            {
                adjusted = TaperAdjuster.Apply(adjusted, taper);
            }

            // The identity check shows whether either adjuster ran, and if neither did, the
            // placement is returned exactly as received.
            if (ReferenceEquals(adjusted, original))
            {
                return placement;
            }

            Placement result = placement;
            result.Frame = adjusted;

            return result;
        }
    }
}
