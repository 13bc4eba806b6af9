/*
 * Turns a detected element change into one short, human-readable summary line. Build picks the
 * text by change type: added elements get a single descriptive fact, deleted ones a fixed phrase,
 * and modified ones a "; "-joined list driven by the change tags. The location, parameter and
 * value-formatting helpers each produce parts of that list. Formatting delegates to
 * ParameterValueFormatter, ParameterChangeDetector and DimensionParameterClassifier, and the
 * unit-suffix helpers below are shared by both the added and modified paths.
 */
using System.Globalization;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core;

public static class ChangeDetailsBuilder
{
    /// <summary>
    /// Location coordinates are treated as feet and converted to millimetres for display, so a 0.01
    /// ft shift becomes 3.048 mm.
    /// </summary>
    private const double FeetToMm = 304.8;

    /// <summary>
    /// Returns an empty string when a modified element has no baseline or when no tag yields a
    /// detail line.
    /// </summary>
    public static string Build(
        PrimaryChangeType type,
        IReadOnlyList<ChangeTag> tags,
        ElementBaseline? old,
        ElementCapture current)
    {
        if (type == PrimaryChangeType.Added)
            return BuildAddedDetails(current);

        if (type == PrimaryChangeType.Deleted)
            return "Element removed";

        if (old == null)
            return string.Empty;

        var details = new List<string>();

        // Type, Level and Phase are reported only when their tag is present and the stored strings
        // actually differ by ordinal comparison, so a tag alone is not enough.
        if (tags.Contains(ChangeTag.Type) && !string.Equals(old.TypeName, current.TypeName, StringComparison.Ordinal))
            details.Add($"Type: {FormatValue(old.TypeName)} → {FormatValue(current.TypeName)}");

        if (tags.Contains(ChangeTag.Level) && !string.Equals(old.Level, current.Level, StringComparison.Ordinal))
            details.Add($"Level: {FormatValue(old.Level)} → {FormatValue(current.Level)}");

        if (tags.Contains(ChangeTag.Phase) && !string.Equals(old.Phase, current.Phase, StringComparison.Ordinal))
            details.Add($"Phase: {FormatValue(old.Phase)} → {FormatValue(current.Phase)}");

        // Unlike the lines above, a Location tag always adds a line, even if the computed offset
        // is tiny.
        if (tags.Contains(ChangeTag.Location))
            details.Add(BuildLocationDetails(old, current));

        // Parameters and Dimensions share one path, so dimension changes appear as individual
        // parameter lines.
        if (tags.Contains(ChangeTag.Parameters) || tags.Contains(ChangeTag.Dimensions))
            details.AddRange(BuildParameterDetails(old, current));

        // Geometry is mentioned only when neither a Type nor a Dimensions tag accompanies it.
        if (tags.Contains(ChangeTag.Geometry)
            && !tags.Contains(ChangeTag.Type)
            && !tags.Contains(ChangeTag.Dimensions))
            details.Add("Geometry changed");

        return details.Count == 0 ? string.Empty : string.Join("; ", details);
    }

    /// <summary>
    /// Reports only the first available fact, in this order: level, then type, then phase, then a
    /// dimension parameter, then the fallback text.
    /// </summary>
    private static string BuildAddedDetails(ElementCapture current)
    {
        // Не перечисляем смещение/ориентацию — для новых элементов это шум.
        if (!string.IsNullOrWhiteSpace(current.Level))
            return $"Level: {current.Level.Trim()}";

        // The type name is skipped when it equals the family name or the display label, compared
        // case-insensitively.
        if (!string.IsNullOrWhiteSpace(current.TypeName)
            && !string.Equals(current.TypeName, current.FamilyName, StringComparison.OrdinalIgnoreCase)
            && !string.Equals(current.TypeName, current.DisplayLabel, StringComparison.OrdinalIgnoreCase))
        {
            return $"Type: {current.TypeName.Trim()}";
        }

        if (!string.IsNullOrWhiteSpace(current.Phase))
            return $"Phase: {current.Phase.Trim()}";

        if (current.Parameters.Count > 0)
        {
            // Returns the first dimension-like parameter with a non-blank value, in the
            // dictionary's enumeration order.
            foreach (var kv in current.Parameters)
            {
                if (IsLengthOrDimensionParameter(kv.Key) && !string.IsNullOrWhiteSpace(kv.Value))
                    return $"{kv.Key}: {FormatParameterValue(kv.Key, kv.Value)}";
            }
        }

        return "New element";
    }

    /// <summary>
    /// With 0.01 ft moved on X, the distance is 3.048 mm, which gives "Moved: 3 mm". With 0.002 ft
    /// on X the distance is 0.61 mm, which gives "ΔX 0.6 mm, ΔY 0.0 mm, ΔZ 0.0 mm".
    /// </summary>
    private static string BuildLocationDetails(ElementBaseline old, ElementCapture current)
    {
        var deltaX = (current.LocationX - old.LocationX) * FeetToMm;
        var deltaY = (current.LocationY - old.LocationY) * FeetToMm;
        var deltaZ = (current.LocationZ - old.LocationZ) * FeetToMm;
        var distance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ);

        if (distance >= 1)
            return $"Moved: {distance.ToString("0", CultureInfo.InvariantCulture)} mm";

        // Below 0.1 mm on every axis the per-axis figures would all print as 0.0, so a generic
        // phrase is used instead.
        if (Math.Abs(deltaX) < 0.1 && Math.Abs(deltaY) < 0.1 && Math.Abs(deltaZ) < 0.1)
            return "Location changed";

        return $"ΔX {deltaX.ToString("0.0", CultureInfo.InvariantCulture)} mm, "
            + $"ΔY {deltaY.ToString("0.0", CultureInfo.InvariantCulture)} mm, "
            + $"ΔZ {deltaZ.ToString("0.0", CultureInfo.InvariantCulture)} mm";
    }

    private static IEnumerable<string> BuildParameterDetails(
        ElementBaseline oldElement,
        ElementCapture currentElement)
    {
        var oldParam = oldElement.Parameters;
        var newParam = currentElement.Parameters;
        // Keys are sorted case-insensitively so the output order does not depend on dictionary
        // order.
        var keys = ParameterChangeDetector
            .ChangedKeys(oldParam, oldElement.RawParameters, newParam, currentElement.RawParameters)
            .OrderBy(k => k, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var lines = new List<string>();
        foreach (var key in keys)
        {
            // A key missing on one side leaves its value null, which is then shown as "—".
            oldParam.TryGetValue(key, out var oldValue);
            newParam.TryGetValue(key, out var newValue);
            lines.Add($"{key}: {FormatParameterValue(key, oldValue)} → {FormatParameterValue(key, newValue)}");
        }

        // The generic phrase appears only when there are no changed keys and both parameter sets
        // are empty. Nine changed keys produce six lines plus "... and 3 more".
        return lines.Count == 0 && oldParam.Count == 0 && newParam.Count == 0
            ? new[] { "Parameters changed" }
            : lines.Count > 6
                ? lines.Take(6).Append($"... and {lines.Count - 6} more")
                : lines;
    }

    public static string FormatValue(string? value)
        => string.IsNullOrWhiteSpace(value)
            ? "—"
            : ParameterValueFormatter.NormalizeLegacyDisplay(value!);

    /// <summary>
    /// A bare number gets a unit from the parameter name: "2400" for a dimension parameter becomes
    /// "2400 mm". Values that already end in a unit suffix are returned unchanged.
    /// </summary>
    public static string FormatParameterValue(string? paramName, string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "—";

        var trimmed = ParameterValueFormatter.NormalizeLegacyDisplay(value!.Trim());
        // Normalization can itself yield the em dash or blank text, so this check repeats the one
        // above.
        if (string.IsNullOrWhiteSpace(trimmed) || trimmed == "—")
            return "—";

        if (HasUnitSymbol(trimmed))
            return trimmed;

        if (IsNumeric(trimmed))
        {
            if (IsLengthOrDimensionParameter(paramName))
                return trimmed + " mm";

            if (IsAreaParameter(paramName))
                return trimmed + " m²";

            if (IsVolumeParameter(paramName))
                return trimmed + " m³";

            if (IsWeightParameter(paramName))
                return trimmed + " kg";

            if (IsAngleOrSlopeParameter(paramName))
                return trimmed + "°";
        }

        return trimmed;
    }

    /// <summary>
    /// This is a pure suffix test, so "m" also matches anything ending in "mm", and any text ending
    /// in "t" or "in" counts as carrying a unit.
    /// </summary>
    private static bool HasUnitSymbol(string value)
    {
        var trimmed = value.Trim();
        return trimmed.EndsWith("mm", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("мм", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("m", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("м", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("cm", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("см", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("m²", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("м²", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("m³", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("м³", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("kg", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("кг", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("t", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("т", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("°", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("%", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("\"", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("'", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("ft", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("in", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A comma is replaced with a dot, so "1,5" parses under the invariant culture.
    /// </summary>
    private static bool IsNumeric(string value)
    {
        var trimmed = value.Trim();
        if (trimmed.Length == 0)
            return false;

        return double.TryParse(
            trimmed.Replace(',', '.'),
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out _);
    }

    /// <summary>Линейные параметры и габариты (без площади/объёма).</summary>
    private static bool IsLengthOrDimensionParameter(string? paramName)
        => DimensionParameterClassifier.IsDimensionParameter(paramName);

    private static bool IsAreaParameter(string? paramName)
    {
        var n = paramName!.Trim();
        return string.Equals(n, "Area", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Площадь", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Paint Area", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Площадь покраски", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Площадь окраски", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Surface Area", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Площадь поверхности", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsVolumeParameter(string? paramName)
    {
        var n = paramName!.Trim();
        return string.Equals(n, "Volume", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Объем", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Объём", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsWeightParameter(string? paramName)
    {
        var n = paramName!.Trim();
        return string.Equals(n, "Weight", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Вес", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Exact Weight", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Точный вес", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Масса", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsAngleOrSlopeParameter(string? paramName)
    {
        var n = paramName!.Trim();
        return string.Equals(n, "Angle", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Угол", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Slope", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Уклон", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Rotation", StringComparison.OrdinalIgnoreCase)
            || string.Equals(n, "Поворот", StringComparison.OrdinalIgnoreCase);
    }
}
