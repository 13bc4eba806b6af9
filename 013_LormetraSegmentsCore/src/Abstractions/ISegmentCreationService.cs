/*
 * Declares one operation that builds a Segment from a creation request; the host anchors, the snap
 * context and the already-snapped flag are all optional.
 */
using System.Collections.Generic;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core.Abstractions
{
    public interface ISegmentCreationService
    {
        Segment Create(
            SegmentCreationRequest request,
            IReadOnlyList<SegmentSnapAnchor> hostAnchors = null,
            bool placementAlreadySnapped = false,
            SnapPlacementContext? snapContext = null);
    }
}
