/*
 * Flips the width-mirrored flag on a placement request or an existing segment by calling its
 * WithWidthMirrored with the opposite value, so two calls give back the original flag. A null
 * argument throws ArgumentNullException.
 */
using System;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core;

/// <summary>Toggles width reflection on preview placement state and existing segments.</summary>
public static class SegmentPlacementMirror
{
    public static SegmentCreationRequest ToggleWidthMirror(SegmentCreationRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        return request.WithWidthMirrored(!request.IsWidthMirrored);
    }

    public static Segment ToggleWidthMirror(Segment segment)
    {
        if (segment is null)
        {
            throw new ArgumentNullException(nameof(segment));
        }

        return segment.WithWidthMirrored(!segment.IsWidthMirrored);
    }
}
