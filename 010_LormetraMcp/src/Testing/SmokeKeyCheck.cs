using System.Text.Json;

namespace Lormetra.Mcp.Testing;

/// <summary>
/// Looks across a parsed answer for keys that look like minifier damage, and for keys a smoke test
/// expects to be present.
/// </summary>
/// <remarks>
/// One check for every present and future answer: a class whose members get renamed trips it
/// without anybody remembering the class exists.
/// </remarks>
public static class SmokeKeyCheck
{
    /// <summary>Short keys that are normal names and are never flagged.</summary>
    private static readonly HashSet<string> ShortNames = new(StringComparer.Ordinal) { "x", "y", "z", "n", "id", "ms", "at" };

    /// <summary>Shortest run of short keys that is suspicious.</summary>
    private const int RunOfShortKeys = 3;

    /// <summary>Describes every odd key in the answer; empty when it looks like real JSON.</summary>
    /// <param name="answer">Any answer, all content items included.</param>
    public static IReadOnlyList<string> Problems(JsonElement answer)
    {
        List<string> problems = new();
        Walk(answer, string.Empty, problems);
        return problems;
    }

    /// <summary>Lists the keys from <paramref name="required"/> that the answer's top level does not carry.</summary>
    /// <param name="answer">The structured answer.</param>
    /// <param name="required">The keys, in their wire form.</param>
    public static IReadOnlyList<string> Missing(JsonElement answer, IEnumerable<string> required)
    {
        HashSet<string> present = answer.ValueKind == JsonValueKind.Object
            ? new HashSet<string>(answer.EnumerateObject().Select(p => p.Name), StringComparer.Ordinal)
            : new HashSet<string>(StringComparer.Ordinal);
        return required.Where(key => !present.Contains(key)).ToArray();
    }

    /// <summary>Recurses into every object and array, building the path of each key.</summary>
    private static void Walk(JsonElement element, string path, List<string> problems)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                CheckObject(element, path, problems);
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    // The path is dotted from the top level with no leading dot, for example
                    // results[0].steps.
                    Walk(property.Value, path.Length == 0 ? property.Name : path + "." + property.Name, problems);
                }
                break;
            case JsonValueKind.Array:
                int index = 0;
                foreach (JsonElement child in element.EnumerateArray())
                {
                    // The index uses invariant culture so paths read the same on any machine
                    // locale.
                    Walk(child, path + "[" + index.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]", problems);
                    index++;
                }
                break;
        }
    }

    /// <summary>Flags generated-looking names, runs of short keys, and a lone one-letter key.</summary>
    private static void CheckObject(JsonElement element, string path, List<string> problems)
    {
        // The top level has an empty path, so it is printed as "top level" instead of a blank
        // location.
        string where = path.Length == 0 ? "top level" : path;
        List<string> shortKeys = new();
        foreach (JsonProperty property in element.EnumerateObject())
        {
            string name = property.Name;
            // A generated-looking key is reported on its own and is never also counted as a short
            // key.
            if (IsGenerated(name))
            {
                problems.Add(where + ": key '" + Printable(name) + "' looks compiler generated or renamed.");
            }
            else if (name.Length <= 2 && !ShortNames.Contains(name) && name.All(c => c is >= 'a' and <= 'z'))
            {
                shortKeys.Add(name);
            }
        }

        // Three or more short keys in one object are reported together, as one problem. Fewer are
        // flagged only when one of them is a single letter, so a lone "ab" passes but a lone "q"
        // is flagged.
        if (shortKeys.Count >= RunOfShortKeys)
        {
            problems.Add(where + ": keys " + string.Join(", ", shortKeys.Select(n => "'" + n + "'")) + " look like renamed members.");
        }
        else if (shortKeys.Any(n => n.Length == 1))
        {
            problems.Add(where + ": key '" + shortKeys.First(n => n.Length == 1) + "' is one letter and looks like a renamed member.");
        }
    }

    /// <summary>A type name, a compiler artifact, or control characters: never a wire key anyone wrote.</summary>
    private static bool IsGenerated(string name)
    {
        // An empty key, angle brackets, or a backing-field suffix is a compiler naming artifact
        // that no wire key should carry.
        if (name.Length == 0 || name.IndexOf('<') >= 0 || name.IndexOf('>') >= 0 || name.IndexOf("k__BackingField", StringComparison.Ordinal) >= 0)
        {
            return true;
        }

        // Anything outside printable ASCII, from space to tilde, is flagged, so non-ASCII letters
        // count as generated too.
        return name.Any(c => c < ' ' || c > '~');
    }

    /// <summary>The key as a failure message can print it without the message itself being odd.</summary>
    private static string Printable(string name)
        => string.Concat(name.Select(c => c < ' ' || c > '~' ? "\\u" + ((int)c).ToString("x4", System.Globalization.CultureInfo.InvariantCulture) : c.ToString()));
}
