/*
 * Enumerates four display modes for segments in a view, one of which is Hidden.
 */
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core
{
    public enum SegmentViewDisplayMode
    {
        Check,
        Construction,
        Drafting,
        Hidden
    }
}
