using System;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

/// <summary>
/// Resolves placement length for a catalog type: its base when length is inherited,
/// or the per-placement length when the type opts in.
/// </summary>
public static class SegmentEffectiveLength
{
    public static double Resolve(Segment segment, SegmentDefinition definition)
    {
        if (segment is null)
        {
            throw new ArgumentNullException(nameof(segment));
        }

        if (definition is null)
        {
            throw new ArgumentNullException(nameof(definition));
        }

        if (definition.LengthInheritanceMode == LengthInheritanceMode.Unique)
        {
            // A placement length of zero or less counts as unset and falls back to the type's base
            // length, even in own-length mode.
            return segment.Length > 0d ? segment.Length : definition.Dimensions.Length;
        }

        return definition.Dimensions.Length;
    }

    public static Dimensions ResolveDimensions(Segment segment, SegmentDefinition definition)
    {
        var length = Resolve(segment, definition);
        // Only the length can differ per placement; width and thickness always come from the type.
        return new Dimensions(length, definition.Dimensions.Width, definition.Dimensions.Thickness);
    }
}
