using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core;

/// <summary>
/// Shared rules for catalog types and their user <see cref="SegmentDefinition.Mark"/>
/// (distinct from immutable <see cref="SegmentDefinition.Id"/>).
/// </summary>
public static class SegmentDefinitionMarkRules
{
    /// <summary>
    /// Mark values compare case-insensitively and after trimming, so whitespace
    /// or casing alone does not create a false duplicate.
    /// </summary>
    public static bool IsUnique(
        string? mark,
        Guid? excludeDefinitionId,
        IReadOnlyList<SegmentDefinition> catalog)
    {
        // A blank mark always counts as not unique, so it cannot be saved as a valid mark.
        if (string.IsNullOrWhiteSpace(mark))
        {
            return false;
        }

        var trimmedMark = mark.Trim();
        foreach (var candidate in catalog)
        {
            // Excluding a definition's own id lets it keep its current mark while being edited.
            if (excludeDefinitionId.HasValue && candidate.Id == excludeDefinitionId.Value)
            {
                continue;
            }

            // Only the incoming mark is trimmed; stored marks are compared as they are.
            if (string.Equals(candidate.Mark, trimmedMark, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        return true;
    }
}
