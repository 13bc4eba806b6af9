/*
 * Enumerates why a parameter sync is reverted: an empty mark, invalid dimensions, or a duplicate
 * mark.
 */
using Lormetra.Segments.Core.Models;

namespace Lormetra.Segments.Core
{
    public enum SegmentParameterSyncRevertReason
    {
        EmptyMark,
        InvalidDimensions,
        DuplicateMark
    }
}
