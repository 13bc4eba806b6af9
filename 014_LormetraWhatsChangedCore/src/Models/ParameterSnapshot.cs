using System.Text.Json;

namespace Lormetra.WhatsChanged.Core.Models;

/// <summary>
/// JSON form of an element's parameter dictionary as stored in the ParametersJson and
/// RawParametersJson columns (column default '{}').
/// </summary>
public static class ParameterSnapshot
{
    public static IReadOnlyDictionary<string, string> Empty { get; } = new Dictionary<string, string>();

    public static string Serialize(IReadOnlyDictionary<string, string> parameters)
        => parameters.Count == 0 ? "{}" : JsonSerializer.Serialize(parameters);

    /// <summary>Null, blank or unreadable JSON gives the shared empty dictionary.</summary>
    public static IReadOnlyDictionary<string, string> Deserialize(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return Empty;

        try
        {
            var map = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
            return map is { Count: > 0 } ? map : Empty;
        }
        catch (JsonException)
        {
            return Empty;
        }
    }
}
