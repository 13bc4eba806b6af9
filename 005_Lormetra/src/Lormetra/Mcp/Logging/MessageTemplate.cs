/*
 * Renders a brace template in one pass. Doubled braces become literal. Each {…} hole takes the
 * next value in order, regardless of its name, and text after a colon inside the hole is the
 * format string. For example, Render("Connection {Connection} closed", [3]) gives "Connection 3
 * closed".
 */
using System;
using System.Globalization;
using System.Text;

namespace Lormetra.Mcp.Logging
{
    /// <summary>
    /// Brace-placeholder interpolation; format arguments may follow a colon.
    /// A placeholder with no matching argument is kept verbatim.
    /// </summary>
    internal static class MessageTemplate
    {
        public static string Render(string template, object[] values)
        {
            var builder = new StringBuilder(template.Length + 32);
            // Index of the next value to use; holes are filled positionally.
            int next = 0;
            int index = 0;
            while (index < template.Length)
            {
                char character = template[index];
                if (character == '{' && index + 1 < template.Length && template[index + 1] == '{')
                {
                    builder.Append('{');
                    index += 2;
                    continue;
                }

                // A single '}' that is not doubled drops through and is copied as plain text.
                if (character == '}' && index + 1 < template.Length && template[index + 1] == '}')
                {
                    builder.Append('}');
                    index += 2;
                    continue;
                }

                if (character != '{')
                {
                    builder.Append(character);
                    index++;
                    continue;
                }

                int close = template.IndexOf('}', index + 1);
                // An unclosed '{' ends the parse, and the rest of the template is copied verbatim.
                if (close < 0)
                {
                    builder.Append(template, index, template.Length - index);
                    break;
                }

                if (next < values.Length)
                {
                    string hole = template.Substring(index + 1, close - index - 1);
                    int colon = hole.IndexOf(':');
                    // For "{Value:F2}" and 1.5, the format is "F2", giving "1.50".
                    string format = colon < 0 ? null : hole.Substring(colon + 1);
                    builder.Append(Format(values[next], format));
                    next++;
                }
                else
                {
                    // Example: with one value, "{A} {B}" renders as "1 {B}".
                    builder.Append(template, index, close - index + 1);
                }

                index = close + 1;
            }

            return builder.ToString();
        }

        private static string Format(object value, string format)
        {
            // IFormattable values use the invariant culture, so the output does not vary with
            // machine settings. A null value prints as "null".
            return value is null
                ? "null"
                : value is IFormattable formattable
                    ? formattable.ToString(format, CultureInfo.InvariantCulture)
                    : value.ToString() ?? "";
        }
    }
}
