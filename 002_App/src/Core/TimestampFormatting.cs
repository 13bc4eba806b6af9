/*
 * Converts timestamps to UTC text with the invariant culture and parses such text back.
 */
using System;
using System.Globalization;
using Resources;

namespace Core
{
    /// <summary>
    /// Formats and parses UTC timestamps with the invariant culture.
    /// </summary>
    public static class TimestampFormatting
    {
        public static string ToUtcIsoString(DateTime value)
        {
            // An unspecified kind is taken as already UTC rather than converted, while local
            // values are converted to UTC.
            var utc = value.Kind == DateTimeKind.Unspecified
                ? DateTime.SpecifyKind(value, DateTimeKind.Utc)
                : value.ToUniversalTime();
            return utc.ToString(StringTable.EO(), CultureInfo.InvariantCulture);
        }

        public static DateTime ParseUtcTimestamp(string text)
        {
            // Blank text yields DateTime.MinValue instead of a parse exception.
            if (string.IsNullOrWhiteSpace(text))
            {
                return DateTime.MinValue;
            }

            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
