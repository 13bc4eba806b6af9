using System;
using System.Linq;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// Palette title matching on whitespace-normalized text, ignoring case. Exact match is always accepted;
    /// when the title may continue, a title that goes on after the label with <c>" - "</c> is accepted too.
    /// </summary>
    internal static class PaletteTitle
    {
        public static bool Matches(string label, string title, bool titleContinues)
        {
            var expected = Normalize(label);
            var actual = Normalize(title);

            // An empty or all-whitespace label never matches, not even an empty title.
            if (expected.Length == 0 || actual.Length == 0) return false;
            if (string.Equals(expected, actual, StringComparison.OrdinalIgnoreCase)) return true;

            // With label "Properties", the title "Properties - Wall" matches only when
            // titleContinues is true.
            return titleContinues && actual.StartsWith(expected + " - ", StringComparison.OrdinalIgnoreCase);
        }

        public static string Normalize(string text)
            => string.IsNullOrWhiteSpace(text)
                ? string.Empty
                : string.Join(" ", text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
    }
}
