/*
 * Wraps System.Text.Json with one shared set of options: camelCase names, indented output, nulls
 * left out when writing, and enums written as strings. TryDeserialize builds on Deserialize and
 * turns both parse exceptions and a null result into false.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AccessPolicy;

public static class JsonSerialization
{
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() }
    };

    public static string Serialize<T>(T value)
    {
        return JsonSerializer.Serialize(value, Options);
    }

    public static T? Deserialize<T>(string json)
    {
        return JsonSerializer.Deserialize<T>(json, Options);
    }

    public static bool TryDeserialize<T>(string json, out T result)
    {
        try
        {
            result = Deserialize<T>(json)!;
            // A literal JSON null parses without error but still makes this return false.
            return result != null;
        }
        catch (Exception ex)
        {
            ErrorReporter.Report(ex, typeof(T).Name, Localization.StringTable.LookupString773(), 31, Localization.StringTable.LookupString774());
            result = default!;
            return false;
        }
    }
}
