/*
 * Turns a deleted element's stored baseline into a one-line description: a prefix chosen by
 * whether the document was unavailable, then level, type and location converted from feet to
 * millimetres.
 */
using System.Collections.Generic;
using System.Globalization;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core;

public static class DeletedChangeDetailsBuilder
{
    /// <summary>
    /// Baseline coordinates are in feet, and one foot is 304.8 mm, so 1.5 ft becomes 457.2 mm.
    /// </summary>
    private const double FeetToMm = 304.8;

    public const string LastKnownPrefix = "Last known:";
    public const string DocumentUnavailablePrefix = "Last known before document was unavailable:";

    public static string Build(ElementBaseline baseline, bool documentUnavailable)
    {
        var prefix = documentUnavailable ? DocumentUnavailablePrefix : LastKnownPrefix;
        var details = FormatDetails(baseline);
        return string.IsNullOrWhiteSpace(details) ? prefix : $"{prefix} {details}";
    }

    private static string FormatDetails(ElementBaseline baseline)
    {
        var parts = new List<string>();

        if (!string.IsNullOrWhiteSpace(baseline.Level))
            parts.Add($"Level {baseline.Level}");

        if (!string.IsNullOrWhiteSpace(baseline.TypeName))
            parts.Add($"Type {baseline.TypeName}");

        var x = baseline.LocationX * FeetToMm;
        var y = baseline.LocationY * FeetToMm;
        var z = baseline.LocationZ * FeetToMm;
        // Coordinates are added even when level and type are blank, and use invariant culture with
        // one decimal so output reads "457.2" under any locale.
        parts.Add(
            $"X {x.ToString("0.0", CultureInfo.InvariantCulture)} mm, " +
            $"Y {y.ToString("0.0", CultureInfo.InvariantCulture)} mm, " +
            $"Z {z.ToString("0.0", CultureInfo.InvariantCulture)} mm");

        return string.Join(", ", parts);
    }
}
