/*
 * Turns a typed length such as "5'6\"", "6 1/2", "25cm" or "1,5" into two numbers: a display value
 * in the active unit (inches for Imperial, millimetres otherwise) and the same length in feet.
 * TryParse takes off an optional sign. It then tries unit suffixes in a fixed order (mm, cm, m,
 * feet mark, ft, inches), then Imperial feet-and-inches separated by spaces, and last a bare
 * number read in the default unit. Each numeric piece goes through TryParseFractionOrNumber, which
 * accepts mixed numbers, simple fractions and decimals in either decimal mark. Metric suffixes end
 * in Finalize, while the other branches compute both outputs inline.
 */
using System;
using System.Globalization;

namespace Lormetra.Segments.Core
{
    /// <summary>
    /// Pure parser for tape-measure / CAD-style length input.
    /// Display value uses the active unit system; feet value is always normalized.
    /// </summary>
    public static class LengthInputParser
    {
        /// <summary>
        /// Characters allowed between a whole number and its fraction, so "5 3/4" and "5-3/4" both
        /// read as 5.75.
        /// </summary>
        private static readonly char[] FractionSeparators = { ' ', '-' };

        /// <summary>
        /// Returns false, with both outputs zero, when nothing parses. Otherwise displayValue is in
        /// inches for Imperial or millimetres for any other system, and feetValue is the same
        /// length in feet. The first matching branch wins, so branch order decides how ambiguous
        /// text is read.
        /// </summary>
        public static bool TryParse(
            string? input,
            LengthUnitSystem defaultSystem,
            out double displayValue,
            out double feetValue)
        {
            // Outputs are zeroed first so every early false return leaves them at 0.
            displayValue = 0;
            feetValue = 0;

            if (string.IsNullOrWhiteSpace(input)) return false;
            // Typographic quotes and primes become ASCII marks before any suffix test, so pasted
            // text like 5′6″ reaches the feet and inch branches.
            var raw = Normalize(input.Trim());
            if (raw.Length == 0) return false;

            var negative = false;
            // One leading sign is taken off here and reapplied inside whichever branch matches.
            if (raw.StartsWith("-", StringComparison.Ordinal))
            {
                negative = true;
                raw = raw.Substring(1).Trim();
            }
            else if (raw.StartsWith("+", StringComparison.Ordinal))
            {
                raw = raw.Substring(1).Trim();
            }

            // Rejects input that was only a sign, such as "-" or "+ ".
            if (raw.Length == 0) return false;

            // The mm test must come before the m test, because "12mm" also ends with "m" and would
            // otherwise fail as a metre value with body "12m".
            if (raw.EndsWith("mm", StringComparison.OrdinalIgnoreCase))
            {
                var body = raw.Substring(0, raw.Length - 2).Trim();
                if (!TryParseFractionOrNumber(body, out var mm)) return false;
                // The millimetre value is passed as both arguments because the metric display unit
                // is already millimetres.
                Finalize(negative ? -mm : mm, negative ? -mm : mm, defaultSystem, out displayValue, out feetValue);
                return true;
            }

            if (raw.EndsWith("cm", StringComparison.OrdinalIgnoreCase))
            {
                var body = raw.Substring(0, raw.Length - 2).Trim();
                if (!TryParseFractionOrNumber(body, out var cm)) return false;
                // Example: "2.54cm" becomes 25.4 mm, which Finalize turns into 1 inch for Imperial
                // display and 1/12 ft.
                var mm = cm * 10.0;
                Finalize(negative ? -mm : mm, negative ? -mm : mm, defaultSystem, out displayValue, out feetValue);
                return true;
            }

            // Tested after mm and cm, so only a bare metre suffix gets here; "1.5m" gives 1500 mm.
            if (raw.EndsWith("m", StringComparison.OrdinalIgnoreCase))
            {
                var body = raw.Substring(0, raw.Length - 1).Trim();
                if (!TryParseFractionOrNumber(body, out var meters)) return false;
                var mm = meters * 1000.0;
                Finalize(negative ? -mm : mm, negative ? -mm : mm, defaultSystem, out displayValue, out feetValue);
                return true;
            }

            // Feet-mark form: text before the apostrophe is feet and text after it is inches.
            // Either side may be empty, so "5'" and "'6" are both accepted.
            var feetMarkIndex = raw.IndexOf('\'');
            if (feetMarkIndex >= 0)
            {
                var feetPart = raw.Substring(0, feetMarkIndex).Trim();
                var inchPart = raw.Substring(feetMarkIndex + 1).Trim();

                var totalFeet = 0.0;
                if (feetPart.Length > 0 && !TryParseFractionOrNumber(feetPart, out totalFeet))
                    return false;

                // Strips the joining hyphen of "5'-6\"" and an optional inch suffix, either "in"
                // or a double quote.
                if (inchPart.StartsWith("-", StringComparison.Ordinal)) inchPart = inchPart.Substring(1).Trim();
                if (inchPart.EndsWith("in", StringComparison.OrdinalIgnoreCase)) inchPart = inchPart.Substring(0, inchPart.Length - 2).Trim();
                else if (inchPart.EndsWith("\"", StringComparison.OrdinalIgnoreCase)) inchPart = inchPart.Substring(0, inchPart.Length - 1).Trim();

                var totalInches = 0.0;
                if (inchPart.Length > 0 && !TryParseFractionOrNumber(inchPart, out totalInches))
                    return false;

                // Example: "5'6 1/2\"" gives 5 + 6.5/12 ≈ 5.5417 ft, displayed as 66.5 in or about
                // 1689.1 mm.
                var feet = totalFeet + (totalInches / 12.0);
                if (negative) feet = -feet;

                feetValue = feet;
                displayValue = defaultSystem == LengthUnitSystem.Imperial ? feet * 12.0 : feet * 304.8;
                return true;
            }

            // Foot suffix: "2ft" is 2 ft, shown as 24 in or 609.6 mm.
            if (raw.EndsWith("ft", StringComparison.OrdinalIgnoreCase))
            {
                var body = raw.Substring(0, raw.Length - 2).Trim();
                if (!TryParseFractionOrNumber(body, out var ft)) return false;
                var feet = negative ? -ft : ft;
                feetValue = feet;
                displayValue = defaultSystem == LengthUnitSystem.Imperial ? feet * 12.0 : feet * 304.8;
                return true;
            }

            // Inch forms "6\"" or "6in": the display stays in inches for Imperial and is
            // multiplied by 25.4 to give millimetres otherwise.
            if (raw.EndsWith("\"", StringComparison.Ordinal) ||
                raw.EndsWith("in", StringComparison.OrdinalIgnoreCase))
            {
                var body = raw.EndsWith("\"", StringComparison.Ordinal)
                    ? raw.Substring(0, raw.Length - 1).Trim()
                    : raw.Substring(0, raw.Length - 2).Trim();
                if (!TryParseFractionOrNumber(body, out var inches)) return false;
                var signedInches = negative ? -inches : inches;
                feetValue = signedInches / 12.0;
                displayValue = defaultSystem == LengthUnitSystem.Imperial ? signedInches : signedInches * 25.4;
                return true;
            }

            // Imperial only: two words separated by a space read as feet then inches, so "5 6" is
            // 5.5 ft (66 in).
            if (defaultSystem == LengthUnitSystem.Imperial && raw.Contains(" "))
            {
                var spaceParts = raw.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The second word must not hold a slash. This makes "6 1/2" skip this case and
                // fall through to the bare-number branch as 6.5 inches, rather than 6 ft 0.5 in.
                if (spaceParts.Length == 2 &&
                    !spaceParts[1].Contains("/") &&
                    TryParseInvariantOrCurrent(spaceParts[0], out var feet0) &&
                    TryParseFractionOrNumber(spaceParts[1], out var inches0))
                {
                    var imperialFeet = feet0 + inches0 / 12.0;
                    if (negative) imperialFeet = -imperialFeet;
                    feetValue = imperialFeet;
                    displayValue = imperialFeet * 12.0;
                    return true;
                }

                // Three words with a fraction last, such as "5 6 1/2", read as 5 ft plus the mixed
                // inch value 6.5, giving 66.5 in.
                if (spaceParts.Length == 3 &&
                    spaceParts[2].Contains("/") &&
                    TryParseInvariantOrCurrent(spaceParts[0], out var feet) &&
                    TryParseFractionOrNumber(spaceParts[1] + " " + spaceParts[2], out var inchesAndFraction))
                {
                    var imperialFeet = feet + inchesAndFraction / 12.0;
                    if (negative) imperialFeet = -imperialFeet;
                    feetValue = imperialFeet;
                    displayValue = imperialFeet * 12.0;
                    return true;
                }
            }

            // Bare number with no unit: inches for Imperial, millimetres otherwise. In Metric,
            // "1000" is 1000 mm, about 3.2808 ft.
            if (TryParseFractionOrNumber(raw, out var value))
            {
                var signedValue = negative ? -value : value;
                if (defaultSystem == LengthUnitSystem.Imperial)
                {
                    displayValue = signedValue;
                    feetValue = signedValue / 12.0;
                }
                else
                {
                    displayValue = signedValue;
                    feetValue = signedValue / 304.8;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shared ending for metric suffixes: feet come from millimetres at 304.8 per foot, and
        /// Imperial display divides the millimetres by 25.4 to give inches.
        /// </summary>
        private static void Finalize(
            double signedMm,
            double signedMetricDisplay,
            LengthUnitSystem defaultSystem,
            out double displayValue,
            out double feetValue)
        {
            feetValue = signedMm / 304.8;
            displayValue = defaultSystem == LengthUnitSystem.Imperial ? signedMm / 25.4 : signedMetricDisplay;
        }

        /// <summary>
        /// Tries forms from most to least specific: mixed number ("1 1/2"), then simple fraction
        /// ("3/4"), then plain decimal. Blank text fails.
        /// </summary>
        private static bool TryParseFractionOrNumber(string text, out double value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;

            var t = text.Trim();

            if (TryParseFraction(t, out value))
                return true;

            if (TryParseSimpleFraction(t, out value))
                return true;

            if (TryParseInvariantOrCurrent(t, out value))
                return true;

            return false;
        }

        private static bool TryParseFraction(string text, out double value)
        {
            value = 0;
            var idx = text.IndexOfAny(FractionSeparators);
            // A separator at the very start or end cannot split a whole number from a fraction. So
            // "-3/4" fails here and is then read by TryParseSimpleFraction as -0.75.
            if (idx <= 0 || idx >= text.Length - 1)
                return false;

            var integerPart = text.Substring(0, idx).Trim();
            var fractionPart = text.Substring(idx + 1).Trim();

            // With no slash after the separator this is not a mixed number. "1e-3" fails here and
            // is later read as the decimal 0.001.
            if (!fractionPart.Contains("/"))
                return false;

            // Negative parts are refused, so a mixed number is always a whole number plus a
            // non-negative fraction.
            if (!TryParseInvariantOrCurrent(integerPart, out var integer) || integer < 0)
                return false;

            if (!TryParseSimpleFraction(fractionPart, out var frac) || frac < 0)
                return false;

            value = integer + frac;
            return true;
        }

        private static bool TryParseSimpleFraction(string text, out double value)
        {
            value = 0;
            var idx = text.IndexOf('/');
            // The slash needs text on both sides, and a denominator within 1e-9 of zero is refused
            // instead of being divided by.
            if (idx <= 0 || idx >= text.Length - 1) return false;
            var numerator = text.Substring(0, idx).Trim();
            var denominator = text.Substring(idx + 1).Trim();
            if (!TryParseInvariantOrCurrent(numerator, out var n)
                || !TryParseInvariantOrCurrent(denominator, out var d)
                || Math.Abs(d) < 1e-9)
            {
                return false;
            }

            value = n / d;
            return true;
        }

        /// <summary>
        /// Reads a decimal under NumberStyles.Float, which allows no thousands separator. It tries
        /// the invariant culture, then the current culture, then a swapped decimal mark. Example:
        /// "2,5" fails the invariant parse; unless the current culture uses a decimal comma, the
        /// comma is turned into a dot and the text reads as 2.5.
        /// </summary>
        private static bool TryParseInvariantOrCurrent(string text, out double value)
        {
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return true;

            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                return true;

            if (text.Contains(",") && !text.Contains("."))
            {
                var asDot = text.Replace(',', '.');
                if (double.TryParse(asDot, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    return true;
            }

            if (text.Contains(".") && !text.Contains(","))
            {
                var asComma = text.Replace('.', ',');
                if (double.TryParse(asComma, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                    return true;
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// Maps curly single quotes and the prime to an apostrophe, and curly double quotes and the
        /// double prime to a straight double quote, the only marks the feet and inch tests look
        /// for.
        /// </summary>
        private static string Normalize(string value)
        {
            return value
                .Replace('’', '\'')
                .Replace('‘', '\'')
                .Replace('′', '\'')
                .Replace('”', '"')
                .Replace('“', '"')
                .Replace('″', '"');
        }
    }
}
