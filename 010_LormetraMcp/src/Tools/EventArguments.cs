/*
 * Turns the raw arguments of an events request into an EventPlan: a query for the journal plus a
 * fill count checked to lie between 0 and MaxFill. Missing arguments fall back to no cursor, every
 * kind, no clear and a fill of 0. Any invalid value throws McpInvalidParamsException, so a plan
 * that comes back has passed every check.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools;

/// <summary>The outcome of <see cref="EventArguments.Parse"/>.</summary>
internal readonly record struct EventPlan(EventQuery Query, int Fill);

internal sealed class EventArguments
{
    public const int MaxFill = 2000;

    [JsonPropertyName("since")]
    public JsonElement? Since { get; set; }

    [JsonPropertyName("kinds")]
    public string[]? Kinds { get; set; }

    [JsonPropertyName("clear")]
    public bool? Clear { get; set; }

    [JsonPropertyName("fill")]
    public int? Fill { get; set; }

    public EventPlan Parse()
    {
        var (afterNumber, afterTime) = ParseSince(Since);

        var fill = Fill ?? 0;
        if (fill is < 0 or > MaxFill)
        {
            throw new McpInvalidParamsException($"Argument 'fill' must be between 0 and {MaxFill}.");
        }

        return new EventPlan(new EventQuery(afterNumber, afterTime, ParseKinds(Kinds), Clear ?? false), fill);
    }

    private static (long? Number, DateTimeOffset? Time) ParseSince(JsonElement? since)
    {
        if (since is null or { ValueKind: JsonValueKind.Null or JsonValueKind.Undefined })
        {
            return (null, null);
        }

        var value = since.Value;
        if (value.ValueKind == JsonValueKind.Number)
        {
            // JSON numbers must be whole and non-negative: 42 gives AfterNumber 42, while 3.5 or
            // -1 is refused.
            return value.TryGetInt64(out var number) && number >= 0
                ? (number, null)
                : throw InvalidSince();
        }

        if (value.ValueKind == JsonValueKind.String)
        {
            var text = value.GetString()!.Trim();
            // A record number may also come as a string.
            if (long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
            {
                return (number, null);
            }

            // An empty string never reaches the time parse, and a time without an offset is read
            // as local time. A string sets either AfterNumber or AfterTime, never both.
            if (text.Length > 0 && DateTimeOffset.TryParse(
                    text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var time))
            {
                return (null, time);
            }
        }

        throw InvalidSince();
    }

    private static IReadOnlyCollection<string>? ParseKinds(string[]? kinds)
    {
        if (kinds is null)
        {
            return null;
        }

        if (kinds.Length == 0)
        {
            throw new McpInvalidParamsException(
                "Argument 'kinds' must not be empty; leave it out to read every kind.");
        }

        var result = new List<string>();
        foreach (var name in kinds)
        {
            // Names are matched case-insensitively after trimming and replaced by the canonical
            // spelling, so ["Dialog", " dialog"] yields just "dialog". A null entry becomes an
            // empty name and is refused.
            var kind = EventKinds.All.FirstOrDefault(k =>
                string.Equals(k, (name ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
            if (kind is null)
            {
                throw new McpInvalidParamsException(
                    $"Unknown kind '{name}' in 'kinds'. Known kinds: {string.Join(", ", EventKinds.All)}.");
            }

            if (!result.Contains(kind))
            {
                result.Add(kind);
            }
        }

        return result;
    }

    private static McpInvalidParamsException InvalidSince() =>
        new("Argument 'since' must be a record number (as in 'lastNumber' of the previous answer) "
            + "or a time such as 2026-11-15T10:20:30.");
}
