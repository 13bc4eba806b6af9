/*
 * Declares a single update of a segment definition from an edit request, returning an int.
 */
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Abstractions
{
    public interface ISegmentDefinitionEditService
    {
        int Update(SegmentDefinitionEditRequest request);
    }
}
