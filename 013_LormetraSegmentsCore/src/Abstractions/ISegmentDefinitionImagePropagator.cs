/*
 * Declares pushing an image path onto segments, chosen either by mark or by an explicit list of
 * ids; both forms return an int.
 */
using System;
using System.Collections.Generic;

namespace Lormetra.Segments.Core.Abstractions
{
    public interface ISegmentDefinitionImagePropagator
    {
        int Propagate(string mark, string imagePath);
        int PropagateToSegments(IReadOnlyList<Guid> segmentIds, string imagePath);
    }
}
