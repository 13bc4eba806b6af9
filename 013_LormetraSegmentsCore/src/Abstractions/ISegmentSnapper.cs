/*
 * Declares computing a snapped placement for a candidate request of given dimensions against a
 * list of anchors; the snap options and the placement context are optional and default to null.
 */
using System.Collections.Generic;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Abstractions
{
    public interface ISegmentSnapper
    {
        SnapPlacementResult SnapPlacement(
            SegmentCreationRequest candidate,
            Dimensions candidateDimensions,
            IReadOnlyList<SegmentSnapAnchor> anchors,
            SnapOptions? options = null,
            SnapPlacementContext? context = null);
    }
}
