/*
 * Sets the side offset on a placement request and turns any value under 1e-9 feet in magnitude
 * into exactly 0. For example, 5e-10 is stored as 0 and -0.25 is stored unchanged. A null request
 * throws ArgumentNullException.
 */
using System;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core;

/// <summary>Lateral translation along <c>normal × direction</c> (product local Y).</summary>
public static class SegmentPlacementSideOffset
{
    private const double ZeroToleranceFeet = 1e-9;

    public static SegmentCreationRequest Apply(
        SegmentCreationRequest request,
        double sideOffsetFeet)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        if (Math.Abs(sideOffsetFeet) < ZeroToleranceFeet)
        {
            return request.WithSideOffset(0d);
        }

        return request.WithSideOffset(sideOffsetFeet);
    }
}
