/*
 * Presents one EventPage twice. The constructor copies its fields into JSON-named properties for
 * structured content, and Text renders the same page as prose lines joined by "\n" for the model.
 * Cleared is left out of the JSON when nothing was cleared, and its line appears in the text only
 * when something was.
 */
using System.Globalization;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools;

internal sealed class EventsResult
{
    public EventsResult(EventPage page)
    {
        Events = page.Events;
        LastNumber = page.LastNumber;
        Total = page.Total;
        Capacity = page.Capacity;
        Dropped = page.Dropped;
        Cleared = page.Cleared;
    }

    [JsonPropertyName("events")]
    public IReadOnlyList<EventRecord> Events { get; }

    [JsonPropertyName("lastNumber")]
    public long LastNumber { get; }

    [JsonPropertyName("total")]
    public int Total { get; }

    [JsonPropertyName("capacity")]
    public int Capacity { get; }

    [JsonPropertyName("dropped")]
    public long Dropped { get; }

    [JsonPropertyName("cleared")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Cleared { get; }

    public static string Text(EventPage page)
    {
        var lines = new List<string>();
        if (page.Events.Count == 0)
        {
            // Total counts the journal before filters, so 12 held records that all miss the
            // filters read "No events match (the journal holds 12).", and an empty journal reads
            // just "No events.".
            lines.Add("No events" + (page.Total > 0 ? $" match (the journal holds {page.Total})." : "."));
        }
        else
        {
            foreach (var e in page.Events)
            {
                // Only the clock time at the record's own offset is shown, without the date.
                lines.Add($"#{e.Number} {e.Time.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)} " +
                          $"{e.Kind} {e.Text}");
            }
        }

        lines.Add($"Last number {page.LastNumber}: pass 'since {page.LastNumber}' to read only what comes later.");
        if (page.Dropped > 0)
        {
            lines.Add($"{page.Dropped} older events were dropped (the journal keeps the last {page.Capacity}).");
        }

        if (page.Cleared is { } cleared)
        {
            lines.Add($"The journal was cleared ({cleared} records removed).");
        }

        lines.Add("Revit events seen by this server, kept in memory in a development build only; " +
                  "texts may name elements of the user's project.");
        return string.Join("\n", lines);
    }
}
