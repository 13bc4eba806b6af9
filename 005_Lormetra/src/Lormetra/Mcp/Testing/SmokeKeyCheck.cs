/*
 * Walks a JSON answer depth-first and checks every object's keys, recording each finding with a
 * dotted and indexed path. A key is flagged at once if it is empty or contains angle brackets, a
 * backing-field marker or a character outside printable ASCII. Within one object, lowercase keys
 * of one or two letters that are not on an allow list are reported together when there are three
 * or more, or else only the first one-letter key is reported. Missing compares only an object's
 * top-level keys with a required list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace Lormetra.Mcp.Testing
{
    // Looks through a tool answer for keys that read like compiler generated or renamed members.
    public static class SmokeKeyCheck
    {
        private const int RunOfShortKeys = 3;

        public static IReadOnlyList<string> Problems(JsonElement answer)
        {
            var problems = new List<string>();
            Walk(answer, string.Empty, problems);
            return problems;
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive; a non-object answer reports every required
        /// key as missing.
        /// </summary>
        public static IReadOnlyList<string> Missing(JsonElement answer, IEnumerable<string> required)
        {
            var present = answer.ValueKind == JsonValueKind.Object
                ? new HashSet<string>(answer.EnumerateObject().Select(p => p.Name), StringComparer.Ordinal)
                : new HashSet<string>(StringComparer.Ordinal);
            return required.Where(key => !present.Contains(key)).ToArray();
        }

        /// <summary>
        /// Scalars end the walk. Paths read like items[0].name, and an array at the root gives [0].
        /// </summary>
        private static void Walk(JsonElement element, string path, List<string> problems)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    CheckObject(element, path, problems);
                    foreach (var property in element.EnumerateObject())
                    {
                        Walk(property.Value, path.Length == 0 ? property.Name : path + "." + property.Name, problems);
                    }
                    break;
                case JsonValueKind.Array:
                {
                    var index = 0;
                    foreach (var item in element.EnumerateArray())
                    {
                        Walk(item, path + "[" + index.ToString(CultureInfo.InvariantCulture) + "]", problems);
                        index++;
                    }
                    break;
                }
            }
        }

        private static void CheckObject(JsonElement element, string path, List<string> problems)
        {
            var where = path.Length == 0 ? "top level" : path;
            var shortKeys = new List<string>();
            foreach (var property in element.EnumerateObject())
            {
                var name = property.Name;
                // A generated-looking key is reported and kept out of the short-key count; other
                // keys of one or two letters a to z that are not in ShortNames are collected.
                // Empty keys never reach that test.
                if (IsGenerated(name))
                {
                    problems.Add($"{where}: key '{Printable(name)}' looks compiler generated or renamed.");
                }
                else if (name.Length <= 2 && !ShortNames.Contains(name) && name.All(c => c >= 'a' && c <= 'z'))
                {
                    shortKeys.Add(name);
                }
            }

            // Three or more short keys give one problem listing them all, such as 'ab', 'cd',
            // 'ef'. Fewer give a problem only for the first one-letter key, so 'q' is reported but
            // 'ab' and 'cd' alone are not.
            if (shortKeys.Count >= RunOfShortKeys)
            {
                problems.Add($"{where}: keys {string.Join(", ", shortKeys.Select(n => "'" + n + "'"))} look like renamed members.");
            }
            else if (shortKeys.Any(n => n.Length == 1))
            {
                problems.Add($"{where}: key '{shortKeys.First(n => n.Length == 1)}' is one letter and looks like a renamed member.");
            }
        }

        private static bool IsGenerated(string name) =>
            name.Length == 0
            || name.IndexOf('<') >= 0
            || name.IndexOf('>') >= 0
            || name.IndexOf("k__BackingField", StringComparison.Ordinal) >= 0
            || name.Any(c => c < ' ' || c > '~');

        private static string Printable(string name) =>
            string.Concat(name.Select(c => c < ' ' || c > '~'
                ? "\\u" + ((int)c).ToString("x4", CultureInfo.InvariantCulture)
                : c.ToString()));

        private static readonly HashSet<string> ShortNames = new HashSet<string>(StringComparer.Ordinal)
        {
            "x", "y", "z", "n", "id", "ms", "at",
        };
    }
}
