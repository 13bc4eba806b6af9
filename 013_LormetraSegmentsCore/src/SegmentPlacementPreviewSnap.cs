/*
 * Runs the preview snap chain for one cursor position. Anchors are merged and filtered to the
 * placement plane, the snapper tries a snap, the edge step runs as a fallback when nothing snapped
 * and a context is present, and hysteresis is applied to the outcome. The caller's overlap and
 * side offset are stamped onto the final request last, so the returned request always carries them
 * whatever snapping or hysteresis produced.
 */
using System.Collections.Generic;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

/// <summary>Snap + hysteresis for placement cursor preview (face-to-face view and plan views).</summary>
public static class SegmentPlacementPreviewSnap
{
    /// <summary>
    /// Pipeline: merge and plane-filter anchors → snap → edge-step fallback →
    /// hysteresis → overlap and side offset.
    /// The edge step runs only when nothing snapped and a placement context is available.
    /// </summary>
    public static SnapPlacementResult Compute(
        SegmentCreationRequest request,
        Dimensions dimensions,
        IReadOnlyList<SegmentSnapAnchor> hostAnchors,
        IReadOnlyList<SegmentSnapAnchor> segmentAnchors,
        ISegmentSnapper snapper,
        SnapPreviewHysteresis hysteresis,
        double overlapFeet,
        double sideOffsetFeet,
        SnapPlacementContext? context)
    {
        var anchors = SegmentPlacementPreviewBuilder.MergeAnchors(hostAnchors, segmentAnchors);
        // The plane filter uses SnapOptions.Default, while the snapper gets options built from the
        // already filtered anchors and the context.
        var filteredAnchors = SegmentSnapAnchorFilter.FilterToPlacementPlane(
            anchors,
            request.StartPoint,
            request.Normal,
            SnapOptions.Default);
        var snapOptions = SnapOptionsAdapter.ForPlacement(filteredAnchors, context);
        var snapResult = snapper.SnapPlacement(
            request,
            dimensions,
            filteredAnchors,
            snapOptions,
            context);
        if (!snapResult.DidSnap && context is not null)
        {
            var stepped = SegmentEdgeStepPlacement.Apply(
                request,
                context.Value,
                filteredAnchors,
                snapOptions);
            // The stepped request is marked unsnapped with no matched kind, so later stages see it
            // as a free placement.
            snapResult = new SnapPlacementResult(stepped, DidSnap: false, MatchedKind: null);
        }

        // Hysteresis receives both the snap outcome and the original cursor request.
        var hysteresisResult = hysteresis.Apply(snapResult, request, snapOptions, context);
        return ApplyOverlapAndSideOffset(hysteresisResult, overlapFeet, sideOffsetFeet);
    }

    private static SnapPlacementResult ApplyOverlapAndSideOffset(
        SnapPlacementResult result,
        double overlapFeet,
        double sideOffsetFeet)
    {
        SegmentCreationRequest updated = result.Request;
        // A value is replaced only when it differs by 1e-9 or more.
        if (System.Math.Abs(updated.Overlap - overlapFeet) >= 1e-9)
        {
            updated = SegmentPlacementOverlap.Apply(updated, overlapFeet);
        }

        if (System.Math.Abs(updated.SideOffset - sideOffsetFeet) >= 1e-9)
        {
            updated = SegmentPlacementSideOffset.Apply(updated, sideOffsetFeet);
        }

        // When neither value changed, the original result instance is returned as it is.
        if (ReferenceEquals(updated, result.Request))
        {
            return result;
        }

        return result with { Request = updated };
    }
}
