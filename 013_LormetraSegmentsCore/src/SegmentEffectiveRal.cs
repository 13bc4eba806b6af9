using System;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core;

/// <summary>
/// Resolves catalog vs placement RAL: the placement's when the type uses its own length.
/// </summary>
public static class SegmentEffectiveRal
{
    public static string? Resolve(Segment segment, SegmentDefinition definition)
    {
        if (segment is null)
        {
            throw new ArgumentNullException(nameof(segment));
        }

        if (definition is null)
        {
            throw new ArgumentNullException(nameof(definition));
        }

        // The placement's RAL code is used only in own-length mode, and it is returned even when
        // null, with no fallback to the type's code.
        return definition.LengthInheritanceMode == LengthInheritanceMode.Unique
            ? segment.RalCode
            : definition.RalCode;
    }
}
