/*
 * Declares a paint edit on one segment, taking a new RAL code and construction color plus the
 * group source values; the matching-group flag defaults to true.
 */
using System;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Abstractions
{
    public interface ISegmentInstanceColorEditService
    {
        int UpdatePaint(
            Guid segmentId,
            string newRalCode,
            SegmentColor newConstructionColor,
            string groupSourceRalCode,
            SegmentColor groupSourceConstructionColor,
            bool applyToMatchingGroup = true);
    }
}
