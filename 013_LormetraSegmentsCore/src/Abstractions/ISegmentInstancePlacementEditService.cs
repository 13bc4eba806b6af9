/*
 * Declares batch placement edits over lists of segment ids: mirroring width, turning a quarter
 * clockwise, and setting overlap or side offset in feet.
 */
using System;
using System.Collections.Generic;

namespace Lormetra.Segments.Core.Abstractions
{
    public interface ISegmentInstancePlacementEditService
    {
        void MirrorWidth(IReadOnlyList<Guid> segmentIds);
        void RotateQuarterTurnClockwise(IReadOnlyList<Guid> segmentIds);
        void SetOverlap(IReadOnlyList<Guid> segmentIds, double overlapFeet);
        void SetSideOffset(IReadOnlyList<Guid> segmentIds, double sideOffsetFeet);
    }
}
