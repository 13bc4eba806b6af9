/*
 * Enumerates seven anchor kinds: the two ends, four side positions across width and length, and a
 * host face corner.
 */
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Abstractions
{
    public enum SnapAnchorKind
    {
        Start,
        End,
        SideWidthStart,
        SideWidthEnd,
        SideLengthStart,
        SideLengthEnd,
        HostFaceCorner
    }
}
