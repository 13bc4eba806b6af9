using System;
using System.Globalization;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core;

/// <summary>
/// Stable text form for <see cref="Segment.CreatedAtUtc"/> so every Revit session reads the same UTC instant.
/// </summary>
public static class SegmentCreatedAtUtcStorage
{
    public static string ToStoredString(DateTime createdAtUtc)
    {
        // An unspecified kind is taken as already being UTC rather than converted from local time;
        // local values are converted.
        var utc = createdAtUtc.Kind == DateTimeKind.Unspecified
            ? DateTime.SpecifyKind(createdAtUtc, DateTimeKind.Utc)
            : createdAtUtc.ToUniversalTime();
        // The round-trip "O" format keeps the ticks and a trailing Z, so parsing gives back the
        // same instant with Kind Utc.
        return utc.ToString("O", CultureInfo.InvariantCulture);
    }

    public static DateTime FromStoredString(string? stored)
    {
        // A missing or blank value reads as DateTime.MinValue rather than throwing; malformed text
        // still throws from Parse.
        if (string.IsNullOrWhiteSpace(stored))
        {
            return DateTime.MinValue;
        }

        // RoundtripKind keeps the stored Z, so the value stays UTC instead of being shifted to
        // local time.
        return DateTime.Parse(stored, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }
}
