using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Localization;

namespace AccessPolicy;

/// <summary>
/// Represents a policy rule with its mode and parameters.
/// </summary>
public sealed class PolicyRule
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("mode")]
    public PolicyMode Mode { get; set; }

    [JsonPropertyName("parameters")]
    public Dictionary<string, object?> Parameters { get; set; } = [];

    /// <summary>
    /// Reads a non-negative integer parameter from the configuration dictionary,
    /// handling JsonElement deserialization and fallback defaults.
    /// </summary>
    /// <param name="defaultValue">Default value to return when missing or unreadable.</param>
    /// <returns>The integer value, clamped to 0 or higher.</returns>
    public int GetMinJustificationLength(int defaultValue = 10)
    {
        // The key comes from the string table, not the caller. A missing key or null value returns
        // the default, which is not clamped.
        if (!Parameters.TryGetValue(StringTable.LookupString775(), out var raw) || raw == null)
        {
            return defaultValue;
        }

        // Negatives clamp to 0, so -5 gives 0. Values that cannot become an int fall back to the
        // default, such as a long of 3000000000, a JSON number 2.5 or the text "abc". Text with
        // spaces such as " 7 " still parses to 7.
        return raw switch
        {
            int i => System.Math.Max(0, i),
            long l when l is >= int.MinValue and <= int.MaxValue => System.Math.Max(0, (int)l),
            JsonElement element when element.ValueKind == JsonValueKind.Number
                => element.TryGetInt32(out var v) ? System.Math.Max(0, v) : defaultValue,
            JsonElement element when element.ValueKind == JsonValueKind.String
                => int.TryParse(element.GetString(), out var v) ? System.Math.Max(0, v) : defaultValue,
            _ => int.TryParse(raw.ToString(), out var v) ? System.Math.Max(0, v) : defaultValue
        };
    }

    /// <summary>
    /// Reads a string parameter from the configuration dictionary,
    /// handling JsonElement deserialization.
    /// </summary>
    /// <returns>The string value, or an empty string if missing.</returns>
    public string GetNotificationMessage()
    {
        if (!Parameters.TryGetValue(StringTable.LookupString776(), out var raw) || raw == null)
        {
            return string.Empty;
        }

        // Non-string JSON values come back as their text, and an array or object yields its raw
        // JSON.
        return raw switch
        {
            JsonElement element when element.ValueKind == JsonValueKind.String => element.GetString() ?? string.Empty,
            JsonElement element => element.ToString(),
            _ => raw.ToString() ?? string.Empty
        };
    }

    /// <summary>
    /// Reads a boolean parameter from the configuration dictionary,
    /// handling JsonElement deserialization with true fallback.
    /// </summary>
    /// <returns>The boolean value, default is true.</returns>
    public bool RequiresJustification()
    {
        // Missing or null means enabled. Apart from real booleans, only text equal to one
        // string-table entry, ignoring case, turns it off; any other value, numbers included,
        // reads as enabled.
        if (!Parameters.TryGetValue(StringTable.LookupString778(), out var raw) || raw == null)
        {
            return true;
        }

        return raw switch
        {
            bool value => value,
            JsonElement { ValueKind: JsonValueKind.True } => true,
            JsonElement { ValueKind: JsonValueKind.False } => false,
            JsonElement { ValueKind: JsonValueKind.String } element =>
                !string.Equals(element.GetString(), StringTable.LookupString794(), System.StringComparison.OrdinalIgnoreCase),
            _ => !string.Equals(raw.ToString(), StringTable.LookupString794(), System.StringComparison.OrdinalIgnoreCase)
        };
    }

    /// <summary>
    /// Reads a string list parameter from the configuration dictionary,
    /// handling JsonElement arrays and standard collections.
    /// </summary>
    /// <param name="key">The parameter key.</param>
    /// <returns>The read-only list of strings, or an empty list.</returns>
    public IReadOnlyList<string> GetStringList(string key)
    {
        if (!Parameters.TryGetValue(key, out var raw) || raw == null)
        {
            return [];
        }

        // Pattern order matters because typed string sequences are matched first. A lone string is
        // neither IEnumerable<string> nor IEnumerable<object?>, so it yields an empty list. Blank
        // items are dropped and the rest trimmed, with duplicates kept: [" a ", "", 3] gives ["a",
        // "3"].
        return raw switch
        {
            IEnumerable<string> values => [.. values.Where(static value => !string.IsNullOrWhiteSpace(value)).Select(static value => value.Trim())],
            JsonElement { ValueKind: JsonValueKind.Array } element => [.. element.EnumerateArray().Select(static item => item.ValueKind == JsonValueKind.String ? item.GetString() : item.ToString()).Where(static value => !string.IsNullOrWhiteSpace(value)).Select(static value => value!.Trim())],
            IEnumerable<object?> values => [.. values.Select(static value => value is JsonElement { ValueKind: JsonValueKind.String } element ? element.GetString() : value?.ToString()).Where(static value => !string.IsNullOrWhiteSpace(value)).Select(static value => value!.Trim())],
            _ => []
        };
    }
}
