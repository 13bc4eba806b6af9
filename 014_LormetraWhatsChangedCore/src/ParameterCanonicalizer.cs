/*
 * Turns parameter value strings into canonical text so that diffs ignore cosmetic differences.
 * Values are trimmed and passed through the legacy-display repair, then any leading number is
 * replaced by an invariant-culture rendering rounded to six decimals. Text without a leading
 * number is compared as it stands.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// Canonical forms for parameter values used in diff comparison.
/// Numeric strings are normalized to InvariantCulture with fixed internal precision.
/// </summary>
public static partial class ParameterCanonicalizer
{
    /// <summary>
    /// Decimal places kept before formatting; digits beyond this are treated as noise.
    /// </summary>
    private const int ComparePrecisionDigits = 6;

    [System.Text.RegularExpressions.GeneratedRegex(@"^-?\d+(?:[.,]\d+)?", System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    private static partial System.Text.RegularExpressions.Regex LeadingNumber();

    public static string CanonicalizeForCompare(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        string normalized = ParameterValueFormatter.NormalizeLegacyDisplay(value.Trim());
        // Only the leading number survives, so trailing units are dropped: "12.5 mm" and "12.50 m"
        // both canonicalize to "12.5".
        if (TryParseLeadingNumber(normalized, out double number))
            return FormatCanonicalNumber(number);

        return normalized;
    }

    public static string CanonicalizeDouble(double value) => FormatCanonicalNumber(value);

    public static bool AreSemanticallyEqual(string left, string right) =>
        string.Equals(CanonicalizeForCompare(left), CanonicalizeForCompare(right), StringComparison.Ordinal);

    public static string FormatCanonicalNumber(double value)
    {
        double rounded = Math.Round(value, ComparePrecisionDigits, MidpointRounding.AwayFromZero);
        // Values within a millionth of an integer print without decimals, so 2.0000004 rounds to
        // 2.0 and yields "2"; otherwise G15 gives output such as "3.141593".
        if (Math.Abs(rounded - Math.Round(rounded)) < 0.000001)
            return ((long)Math.Round(rounded)).ToString(CultureInfo.InvariantCulture);

        return rounded.ToString("G15", CultureInfo.InvariantCulture);
    }

    private static bool TryParseLeadingNumber(string value, out double number)
    {
        number = 0;
        var match = LeadingNumber().Match(value);
        if (!match.Success)
            return false;

        // A comma is accepted as the decimal separator, so "1,5" parses as 1.5.
        string text = match.Value.Replace(',', '.');
        return double.TryParse(
            text,
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out number);
    }
}
