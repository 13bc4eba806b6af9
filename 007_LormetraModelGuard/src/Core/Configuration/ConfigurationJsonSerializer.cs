/*
 * Wraps System.Text.Json with one shared set of options: camelCase names, indented output, nulls
 * left out when writing, and enums written as their names. TryDeserialize reports any exception
 * through CoreLog and returns false instead of throwing.
 */
using System.Text.Json;
using Lormetra.ModelGuard.Core.Diagnostics;

namespace Lormetra.ModelGuard.Core.Configuration;

public static class ConfigurationJsonSerializer
{
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
        Converters =
        {
            new System.Text.Json.Serialization.JsonStringEnumConverter()
        }
    };

    public static string Serialize<T>(T value)
    {
        return JsonSerializer.Serialize(value, Options);
    }

    public static T Deserialize<T>(string json)
    {
        return JsonSerializer.Deserialize<T>(json, Options);
    }

    public static bool TryDeserialize<T>(string json, out T value)
    {
        try
        {
            value = Deserialize<T>(json);
            // JSON that parses to null, such as the literal null, counts as a failure here even
            // though nothing was thrown.
            return value != null;
        }
        catch (Exception ex)
        {
            CoreLog.Report(ex, typeof(T).Name, nameof(TryDeserialize));
            value = default!;
            return false;
        }
    }
}
