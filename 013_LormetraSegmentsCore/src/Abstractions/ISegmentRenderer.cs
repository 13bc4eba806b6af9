/*
 * Declares drawing a segment with its definition, updating an existing drawing, and erasing a
 * drawing by segment id alone.
 */
using System;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core.Abstractions
{
    public interface ISegmentRenderer
    {
        void Render(Segment segment, SegmentDefinition definition);
        void Update(Segment segment, SegmentDefinition definition);
        void Erase(Guid segmentId);
    }
}
