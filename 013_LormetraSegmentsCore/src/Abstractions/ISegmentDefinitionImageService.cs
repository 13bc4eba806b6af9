/*
 * Declares four ways to set an image path: by definition id, by mark, from a plate-edited segment,
 * or for a list of segment ids.
 */
using System;
using System.Collections.Generic;

namespace Lormetra.Segments.Core.Abstractions
{
    public interface ISegmentDefinitionImageService
    {
        int UpdateImage(Guid definitionId, string imagePath);
        int UpdateImageForMark(string mark, string imagePath);
        int UpdateImageFromPlateEdit(Guid segmentId, string imagePath);
        int UpdateImageForSegments(IReadOnlyList<Guid> segmentIds, string imagePath);
    }
}
