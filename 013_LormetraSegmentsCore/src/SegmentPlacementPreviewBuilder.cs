/*
 * Turns a snap result into a Segment used only for preview, and joins host and segment snap
 * anchors into one list for the snapper. The preview takes the definition's id and stored length
 * together with the request's start point, direction, normal, mirror flag, overlap and side
 * offset.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core;

/// <summary>Builds preview segments and merged snap anchors for cursor snap paths.</summary>
public static class SegmentPlacementPreviewBuilder
{
    /// <summary>
    /// Every preview segment built here carries this same fixed id.
    /// </summary>
    public static readonly Guid PreviewSegmentId = new("11111111-1111-1111-1111-111111111111");

    /// <remarks>
    /// Uses <see cref="Segment.StartPoint"/> = snap result <see cref="SegmentCreationRequest.StartPoint"/>.
    /// </remarks>
    public static Segment BuildPreviewSegment(
        SnapPlacementResult snapResult,
        SegmentDefinition definition)
    {
        var request = snapResult.Request;
        // Length comes from the definition's stored dimensions, not from any per-segment effective
        // length.
        return new Segment(
            PreviewSegmentId,
            definition.Id,
            request.StartPoint,
            request.Direction,
            request.Normal,
            definition.Dimensions.Length,
            request.IsWidthMirrored,
            request.Overlap,
            sideOffset: request.SideOffset);
    }

    public static IReadOnlyList<SegmentSnapAnchor> MergeAnchors(
        IReadOnlyList<SegmentSnapAnchor> hostAnchors,
        IReadOnlyList<SegmentSnapAnchor> segmentAnchors)
    {
        // With no host anchors, the segment anchor list itself is returned and no new list is
        // built.
        if (hostAnchors.Count == 0)
        {
            return segmentAnchors;
        }

        // Host anchors come before segment anchors in the merged list.
        var merged = new List<SegmentSnapAnchor>(hostAnchors.Count + segmentAnchors.Count);
        merged.AddRange(hostAnchors);
        merged.AddRange(segmentAnchors);
        return merged;
    }
}
