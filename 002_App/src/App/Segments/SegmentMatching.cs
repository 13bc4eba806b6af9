/*
 * Thin forwarding layer: each method passes its arguments unchanged to a SegmentSplitter overload
 * and returns that result, holding no state. FilterByDistance differs by supplying a fixed cached
 * text and the profile default colour as extra arguments.
 */
using System.Collections.Generic;
using Model;
using Resources;

namespace App.Segments;

/// <summary>
/// Convenience overloads for <see cref="SegmentSplitter"/>.
/// </summary>
public static class SegmentMatching
{
    public static bool HasMatch(IReadOnlyList<Segment2> len, SegmentProfile mark) => SegmentSplitter.A(len, mark);

    public static IReadOnlyList<Segment2> FilterMatches(IReadOnlyList<Segment2> len, SegmentProfile mark) => SegmentSplitter.C(len, mark);

    public static IReadOnlyList<Segment2> FilterByDistance(IReadOnlyList<Segment2> len, double tolerance) =>
        SegmentSplitter.A(len, tolerance, StringTable.CachedText096(), SegmentProfile.GetDefaultColor());

    /// <summary>
    /// The out parameter is filled by SegmentSplitter and handed straight to the caller.
    /// </summary>
    public static SegmentProfile PickBestMatch(SegmentProfile preferred, IReadOnlyList<Segment2> siblings, out IReadOnlyList<Segment2> exact) =>
        SegmentSplitter.A(preferred, siblings, out exact);

    public static Segment2 RemapSegment(Segment2 segment, SegmentProfile x, SegmentProfile y) => SegmentSplitter.a(segment, x, y);

    public static bool CanReplace(Segment2 segment, SegmentProfile x, SegmentProfile y) => SegmentSplitter.b(segment, x, y);

    public static double ComputeScore(IReadOnlyList<Segment2> len, SegmentProfile mark) => SegmentSplitter.c(len, mark);
}
