/*
 * Chooses a segment's image path: the placement's own when the type's length mode is Unique,
 * otherwise the type's, normalized either way. ResolveForParameterWrite then decides what gets
 * written.
 */
using System;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core;

/// <summary>
/// Resolves the image path used by construction views and parameter writes.
/// </summary>
public static class SegmentEffectiveImage
{
    /// <summary>Resolved construction-view image (nullable when none).</summary>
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

        return definition.LengthInheritanceMode == LengthInheritanceMode.Unique
            ? SegmentImagePath.Normalize(segment.ImagePath)
            : SegmentImagePath.Normalize(definition.ImagePath);
    }

    /// <summary>
    /// With useResolvedImage false, a null effective path falls back to the definition path exactly
    /// as passed. With true, a null path is written as null.
    /// </summary>
    public static string? ResolveForParameterWrite(
        string? effectiveImagePath,
        string? definitionImagePath,
        bool useResolvedImage)
        => useResolvedImage ? effectiveImagePath : (effectiveImagePath ?? definitionImagePath);
}
