/*
 * Returns the first catalog definition whose mark equals the trimmed input under ordinal
 * case-insensitive comparison; a null or blank mark returns null, and with duplicate marks catalog
 * order decides.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core;

/// <summary>Resolves a <see cref="SegmentDefinition"/> by <see cref="SegmentDefinition.Mark"/>.</summary>
public static class SegmentDefinitionCatalogLookup
{
    public static SegmentDefinition? FindByMark(string? mark, IReadOnlyList<SegmentDefinition> catalog)
    {
        if (string.IsNullOrWhiteSpace(mark))
        {
            return null;
        }

        var wanted = mark.Trim();
        foreach (var definition in catalog)
        {
            if (string.Equals(definition.Mark, wanted, StringComparison.OrdinalIgnoreCase))
            {
                return definition;
            }
        }

        return null;
    }
}
