/*
 * One journal entry, read-only once built: its number, time, kind and text, written to JSON as n,
 * time, kind and text.
 */
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools;

internal sealed class EventRecord
{
    public EventRecord(long number, DateTimeOffset time, string kind, string text)
    {
        Number = number;
        Time = time;
        Kind = kind;
        Text = text;
    }

    [JsonPropertyName("n")]
    public long Number { get; }

    [JsonPropertyName("time")]
    public DateTimeOffset Time { get; }

    [JsonPropertyName("kind")]
    public string Kind { get; }

    [JsonPropertyName("text")]
    public string Text { get; }
}
