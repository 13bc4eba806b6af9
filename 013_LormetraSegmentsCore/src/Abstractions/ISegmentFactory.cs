/*
 * Declares building a Segment from a creation request together with the SegmentDefinition it uses.
 */
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core.Abstractions
{
    public interface ISegmentFactory
    {
        Segment Create(SegmentCreationRequest request, SegmentDefinition definition);
    }
}
