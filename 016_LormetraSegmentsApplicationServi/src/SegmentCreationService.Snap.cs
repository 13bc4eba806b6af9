using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Application.Services;

public sealed partial class SegmentCreationService
{
    /// <summary>
    /// Tries the snapper against the stored segments' anchors (host anchors first). If nothing
    /// snaps and a placement context is given, steps the start along the context's reference edge.
    /// Otherwise the request is returned unchanged.
    /// </summary>
    private SegmentCreationRequest ResolveSnapRequest(
        SegmentCreationRequest request,
        SegmentDefinition definition,
        IReadOnlyList<SegmentSnapAnchor>? hostAnchors,
        SnapPlacementContext? snapContext)
    {
        // Anchors come from segments already stored; the new segment is saved only after
        // creation, so it never snaps to itself.
        var segmentAnchors = SegmentAnchorCollector.Collect(_repository.GetAll(), _definitions.FindById);
        var anchors = MergeAnchors(hostAnchors, segmentAnchors);
        var planeAnchors = SegmentSnapAnchorFilter.FilterToPlacementPlane(
            anchors,
            request.StartPoint,
            request.Normal,
            SnapOptions.Default);
        var options = SnapOptionsAdapter.ForPlacement(planeAnchors, snapContext);
        var result = _snapper.SnapPlacement(request, definition.Dimensions, planeAnchors, options, snapContext);
        if (result.DidSnap)
        {
            _logger.Information(
                "SegmentCreationService: snapped start {From} -> {To} ({Kind})",
                request.StartPoint, result.Request.StartPoint, result.MatchedKind);
            return result.Request;
        }

        if (snapContext.HasValue)
        {
            var stepped = SegmentEdgeStepPlacement.Apply(request, snapContext.Value, planeAnchors, options);
            // A move of 1e-9 ft or less counts as no snap.
            if (stepped.StartPoint.DistanceTo(request.StartPoint) > 1e-9)
            {
                _logger.Information(
                    "SegmentCreationService: edge-stepped start {From} -> {To} ({AnchorCount} anchors)",
                    request.StartPoint, stepped.StartPoint, planeAnchors.Count);
                return stepped;
            }
        }

        _logger.Information(
            "SegmentCreationService: no snap among {AnchorCount} anchors, start {Start}",
            planeAnchors.Count, request.StartPoint);
        return request;
    }
}
