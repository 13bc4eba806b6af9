/*
 * Two independent static helpers with no shared state. ZeroPad builds a string-table prefix
 * followed by a capped run of zeros. TryParseNumber turns user input into a finite double, trying
 * the current culture, then the invariant culture, then a comma-to-dot rewrite.
 */
using System;
using System.Text;

namespace Contracts
{
    /// <summary>
    /// Форматирование числовых значений и разбор пользовательского ввода.
    /// </summary>
    public static class NumberText
    {
        #region Методы

        /// <summary>
        /// Префикс, дополненный нулями (не более 10); при неположительном количестве — текст по умолчанию.
        /// </summary>
        public static string ZeroPad(int digits)
        {
            bool isEmpty = digits <= 0;
            string result;
            if (isEmpty)
            {
                // Zero or negative digits skip padding and return the string table's default text.
                result = Resources.StringTable.CachedText346();
            }
            else
            {
                StringBuilder builder = new StringBuilder(Resources.StringTable.eu());
                // The zero run is capped at 10, so digits 15 appends ten zeros after the prefix.
                builder.Append('0', Math.Min(digits, 10));
                result = builder.ToString();
            }
            return result;
        }

        /// <summary>
        /// Строка ввода от пользователя в конечное вещественное значение.
        /// </summary>
        public static bool TryParseNumber(string text, out double value)
        {
            // Every false return leaves value at 0.
            value = 0d;
            if (text == null)
            {
                return false;
            }
            string trimmed = text.Trim();
            if (trimmed.Length == 0)
            {
                return false;
            }
            // Any letter or '%' rejects the input, which also rules out exponent forms like "1e5".
            foreach (char symbol in trimmed)
            {
                if (char.IsLetter(symbol) || symbol == '%')
                {
                    return false;
                }
            }
            if (double.TryParse(trimmed, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out value))
            {
                // A successful parse still fails if the result is NaN or infinite.
                return !double.IsNaN(value) && !double.IsInfinity(value);
            }
            if (double.TryParse(trimmed, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                return !double.IsNaN(value) && !double.IsInfinity(value);
            }
            string normalized = trimmed.Replace(',', '.');
            // This retry runs only when a comma was present, so "3,5" that failed both cultures
            // becomes "3.5" and yields 3.5.
            if (!string.Equals(normalized, trimmed, StringComparison.Ordinal) && double.TryParse(normalized, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                return !double.IsNaN(value) && !double.IsInfinity(value);
            }
            return false;
        }

        #endregion
    }
}
