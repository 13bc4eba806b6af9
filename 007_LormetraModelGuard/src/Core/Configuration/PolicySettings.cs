/*
 * Stores one policy's id, its mode and a loosely typed parameter bag, and reads typed values back
 * out of that bag. Values built in code arrive as CLR objects, but after deserializing into
 * object? they arrive as JsonElement. Each getter therefore handles both kinds and falls back to a
 * default when a key is absent, null or unreadable.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lormetra.ModelGuard.Core.Configuration;

public sealed class PolicySettings
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("mode")]
    public PolicyMode Mode { get; set; } = PolicyMode.Disabled;

    [JsonPropertyName("parameters")]
    public Dictionary<string, object?> Parameters { get; set; } = [];

    /// <summary>
    /// Negative values clamp to 0, and longs outside the int range give the default. For example,
    /// 25 gives 25 and -5 gives 0. JSON 12.5 fails TryGetInt32 and gives the default, while the
    /// JSON string "30" parses to 30.
    /// </summary>
    public int GetMinJustificationLength(int defaultValue = 10)
    {
        if (!Parameters.TryGetValue("minJustificationLength", out object? raw) || raw == null)
        {
            return defaultValue;
        }

        return raw switch
        {
            int intValue => Math.Max(0, intValue),
            long longValue => longValue >= int.MinValue && longValue <= int.MaxValue
                ? Math.Max(0, (int)longValue)
                : defaultValue,
            JsonElement { ValueKind: JsonValueKind.Number } jsonNumber =>
                jsonNumber.TryGetInt32(out int fromJson) ? Math.Max(0, fromJson) : defaultValue,
            JsonElement jsonString => int.TryParse(jsonString.ToString(), out int fromString)
                ? Math.Max(0, fromString)
                : defaultValue,
            _ => int.TryParse(raw.ToString(), out int fromObject) ? Math.Max(0, fromObject) : defaultValue
        };
    }

    public string GetNotificationMessage()
    {
        if (!Parameters.TryGetValue("notificationMessage", out object? raw) || raw == null)
        {
            return string.Empty;
        }

        // Any non-null value is turned into text, so a number or boolean comes back in its string
        // form instead of as empty.
        return raw.ToString() ?? string.Empty;
    }

    /// <summary>
    /// A missing or null value means true, and only a value that reads as false, in any case, turns
    /// it off. Other text such as "no" or "0" still counts as true.
    /// </summary>
    public bool RequiresJustification()
    {
        if (!Parameters.TryGetValue("requireJustification", out object? raw) || raw == null)
        {
            return true;
        }

        return raw switch
        {
            bool boolValue => boolValue,
            JsonElement { ValueKind: JsonValueKind.True } jsonTrue => true,
            JsonElement { ValueKind: JsonValueKind.False } jsonFalse => false,
            JsonElement { ValueKind: JsonValueKind.String } jsonString => !string.Equals(
                jsonString.GetString(),
                false.ToString(),
                StringComparison.OrdinalIgnoreCase),
            _ => !string.Equals(raw.ToString(), false.ToString(), StringComparison.OrdinalIgnoreCase)
        };
    }

    /// <summary>
    /// Accepts a string sequence, a JSON array or an object sequence, then trims each item and
    /// drops blank ones. Any other value, including a single string, yields an empty list. For
    /// example, the JSON array [" a ", "", 3] gives ["a", "3"].
    /// </summary>
    public IReadOnlyList<string> GetStringList(string key)
    {
        if (!Parameters.TryGetValue(key, out object? raw) || raw == null)
        {
            return Array.Empty<string>();
        }

        if (raw is IEnumerable<string> stringEnumerable)
        {
            return stringEnumerable
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.Trim())
                .ToList();
        }

        if (raw is JsonElement jsonElement && jsonElement.ValueKind == JsonValueKind.Array)
        {
            return jsonElement.EnumerateArray()
                .Select(item => item.ValueKind == JsonValueKind.String ? item.GetString()! : item.ToString())
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.Trim())
                .ToList();
        }

        if (raw is IEnumerable<object> objectEnumerable)
        {
            return objectEnumerable
                .Select(o => o is JsonElement { ValueKind: JsonValueKind.String } el
                    ? el.GetString()
                    : o is JsonElement je ? je.ToString() : o?.ToString())
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s!.Trim())
                .ToList();
        }

        return [];
    }
}
