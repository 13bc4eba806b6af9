using System;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

/// <summary>
/// Applies fallbacks after deserialization when optional properties were absent.
/// </summary>
public static class SegmentInstanceMigrationResolve
{
    /// <summary>
    /// Sets length, paint, and image from definition when flags are <see langword="false"/>.
    /// </summary>
    public static Segment ApplyFallbacks(
        Segment segment,
        SegmentDefinition? definition,
        bool legacyHasLength,
        bool legacyHasPaint,
        bool legacyHasImage = false)
    {
        if (segment is null) throw new ArgumentNullException(nameof(segment));

        // Length is kept when it was stored or no definition exists; otherwise the catalog length
        // fills the gap.
        var length = (legacyHasLength || definition is null)
            ? segment.Length
            : definition.Dimensions.Length;

        var migrated = segment.WithLength(length);
        // Without a definition, paint and image stay as deserialized even when flagged absent.
        if (definition is not null && !legacyHasPaint)
            migrated = migrated.WithPaint(definition.RalCode, definition.ConstructionColor);
        if (definition is not null && !legacyHasImage)
            migrated = migrated.WithImagePath(definition.ImagePath);

        return migrated;
    }
}
