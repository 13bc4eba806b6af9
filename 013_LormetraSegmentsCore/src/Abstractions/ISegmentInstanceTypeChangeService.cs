/*
 * Declares a type change in two forms: ChangeType returns nothing, while TryChangeType returns a
 * result object.
 */
namespace Lormetra.Segments.Core.Abstractions
{
    public interface ISegmentInstanceTypeChangeService
    {
        void ChangeType(SegmentInstanceTypeChangeRequest request);
        SegmentInstanceTypeChangeResult TryChangeType(SegmentInstanceTypeChangeRequest request);
    }
}
