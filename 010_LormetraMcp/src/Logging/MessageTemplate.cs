/*
 * Fills a template from left to right, with each {…} placeholder taking the next value in order.
 * "{{" and "}}" produce literal braces. In a placeholder, the text before a colon is ignored and
 * the text after it becomes the format string.
 */
using System.Globalization;
using System.Text;

namespace Lormetra.Mcp.Logging;

/// <summary>
/// Renders the plugin's log messages without a logging library. Placeholder
/// names are dropped: they only annotated the array.
/// </summary>
internal static class MessageTemplate
{
    public static string Render(string template, object[] values)
    {
        var builder = new StringBuilder(template.Length + 32);
        var next = 0;
        for (var i = 0; i < template.Length; i++)
        {
            var current = template[i];
            if (current == '{' && i + 1 < template.Length && template[i + 1] == '{')
            {
                builder.Append('{');
                i++;
                continue;
            }
            if (current == '}' && i + 1 < template.Length && template[i + 1] == '}')
            {
                builder.Append('}');
                i++;
                continue;
            }
            if (current != '{')
            {
                builder.Append(current);
                continue;
            }
            // A '{' with no later '}' is copied through with the rest of the template, e.g. "a {b"
            // stays "a {b".
            var close = template.IndexOf('}', i + 1);
            if (close < 0)
            {
                builder.Append(template, i, template.Length - i);
                break;
            }
            if (next < values.Length)
            {
                var holder = template.Substring(i + 1, close - i - 1);
                var colon = holder.IndexOf(':');
                // e.g. "{Count:N2}" with the value 3 renders as "3.00" in the invariant culture.
                builder.Append(Format(values[next], colon >= 0 ? holder.Substring(colon + 1) : null));
                next++;
            }
            else
            {
                // Placeholders beyond the supplied values stay as written, braces included.
                builder.Append(template, i, close - i + 1);
            }
            i = close;
        }
        return builder.ToString();
    }

    /// <summary>
    /// A null value prints as "null"; a value that is not IFormattable uses ToString, and a null
    /// from ToString becomes empty.
    /// </summary>
    private static string Format(object? value, string? format)
        => value is null
            ? "null"
            : value is IFormattable formattable
                ? formattable.ToString(format, CultureInfo.InvariantCulture)
                : value.ToString() ?? "";
}
