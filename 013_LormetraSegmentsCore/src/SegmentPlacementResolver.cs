using System;

namespace Lormetra.Segments.Core;

/// <summary>
/// Lets callers skip a second snap when the pose already came from the shared pipeline.
/// </summary>
public static class SegmentPlacementResolver
{
    /// <summary>
    /// Returns the request unchanged when placement already reflects a shared snap pipeline.
    /// </summary>
    public static T Resolve<T>(
        T request,
        bool placementAlreadySnapped,
        Func<T, T> applySnap)
    {
        // A null delegate throws even when it would not be called.
        if (applySnap is null)
        {
            throw new ArgumentNullException(nameof(applySnap));
        }

        return placementAlreadySnapped ? request : applySnap(request);
    }
}
