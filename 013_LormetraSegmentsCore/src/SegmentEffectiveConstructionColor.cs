using System;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

/// <summary>Construction color: the placement's own when the type uses its own length, otherwise the type's.</summary>
public static class SegmentEffectiveConstructionColor
{
    public static SegmentColor Resolve(Segment segment, SegmentDefinition definition)
    {
        if (segment is null)
        {
            throw new ArgumentNullException(nameof(segment));
        }

        if (definition is null)
        {
            throw new ArgumentNullException(nameof(definition));
        }

        // As with RAL and image, the placement's own value applies only in own-length mode; with
        // inherited length the type's color is used.
        return definition.LengthInheritanceMode == LengthInheritanceMode.Unique
            ? segment.ConstructionColor
            : definition.ConstructionColor;
    }
}
