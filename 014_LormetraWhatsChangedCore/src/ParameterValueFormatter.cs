/*
 * Repairs numbers shown in a garbled legacy form such as "12.0,5mm" by rebuilding the value from
 * the whole part and the digits after the comma. The value is re-rendered with at most two
 * decimals in the current culture; any other input is returned trimmed. ParameterCanonicalizer
 * calls this before its own number parsing.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Lormetra.WhatsChanged.Core;

public static partial class ParameterValueFormatter
{
    public static string NormalizeLegacyDisplay(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        string trimmed = value.Trim();
        var match = CorruptedLegacyNumber().Match(trimmed);
        if (!match.Success)
            return trimmed;

        // For "12.0,5mm" the groups are "12", "5" and "mm", giving 12.5 and then "12.5mm" where
        // the current culture uses a period.
        if (!TryParseNumberParts(
                match.Groups[1].Value,
                match.Groups[2].Value,
                out double number))
            return trimmed;

        string unit = match.Groups[3].Value;
        // This uses the current culture, so a comma-decimal culture yields "12,5mm"; "0.##" rounds
        // to two decimals, turning 12.456 into "12.46".
        string formatted = number.ToString("0.##", CultureInfo.CurrentCulture);
        return formatted + unit;
    }

    /// <summary>
    /// Minimal formatting for strings already canonicalized by Revit; does not reinterpret raw doubles.
    /// </summary>
    [Obsolete("Use Revit UnitFormatUtils at capture time. Kept for existing tests.")]
    public static string Format(string? value) => NormalizeLegacyDisplay(value);

    private static bool TryParseNumberParts(
        string wholePart,
        string fractionalPart,
        out double number)
    {
        number = 0;

        if (!int.TryParse(
                wholePart,
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out int whole))
            return false;

        if (fractionalPart.Length == 0)
        {
            number = whole;
            return true;
        }

        string decimalText = "0." + fractionalPart;
        if (!double.TryParse(
                decimalText,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out double fractional))
            return false;

        // The sign is read from the text because "-0" parses to 0: "-0.0,25" must give -0.25, and
        // "-3.0,25" gives -3.25.
        bool negative = wholePart.StartsWith('-');
        number = negative ? whole - fractional : whole + fractional;
        return true;
    }

    [GeneratedRegex(@"^(-?\d+)\.0,(\d+)(.*)$", RegexOptions.CultureInvariant)]
    private static partial Regex CorruptedLegacyNumber();
}
