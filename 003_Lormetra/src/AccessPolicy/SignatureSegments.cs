/*
 * Builds a signature by joining trimmed override strings with the unit separator, and compares a
 * later override list against a stored signature position by position. Blank values become empty
 * in both paths, so indices line up.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AccessPolicy;

public static class SignatureSegments
{
    public const char SegmentSeparator = '\u001F';

    public static string ComputeSignature(IReadOnlyList<string?> segmentOverrides)
    {
        List<string> segments = segmentOverrides
            .Select(Normalize)
            .ToList();

        // All-blank input, including an empty list, gives an empty signature.
        return segments.Any(static value => value.Length > 0)
            ? string.Join(SegmentSeparator.ToString(), segments)
            : string.Empty;
    }

    public static IReadOnlyList<int> FindChangedIndices(string? previousSignature, IReadOnlyList<string?> currentOverrides)
    {
        string[] previousSegments = previousSignature?.Split(SegmentSeparator) ?? [];
        var changedIndices = new List<int>();
        for (var index = 0; index < currentOverrides.Count; index++)
        {
            var currentValue = Normalize(currentOverrides[index]);
            // Only non-blank current values count; an index past the previous segments compares
            // against null, so any value there is reported as changed.
            if (currentValue.Length > 0 &&
                !string.Equals(index < previousSegments.Length ? previousSegments[index] : null, currentValue, StringComparison.Ordinal))
            {
                changedIndices.Add(index);
            }
        }

        return changedIndices;
    }

    private static string Normalize(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim();
    }
}
