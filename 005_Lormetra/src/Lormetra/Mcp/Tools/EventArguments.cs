using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// The arguments of the events tool: <c>since</c> is a record number, a time, or
    /// null for a read from the start of what is kept; <c>kinds</c> limits the read;
    /// <c>clear</c> empties the journal after reading; <c>fill</c> is handed to the plan
    /// with the query.
    /// </summary>
    internal sealed class EventArguments
    {
        /// <summary>
        /// The highest value accepted for <see cref="Fill"/>.
        /// </summary>
        public const int MaxFill = 2000;

        /// <summary>
        /// The read is cut to events after this: a record number (<c>n</c>), sent as a
        /// JSON number or a string of digits, or a time such as <c>2026-11-15T10:20:30</c>,
        /// meaning any other string <c>DateTimeOffset.TryParse</c> understands, read as
        /// this computer's time when it has no offset.
        /// </summary>
        [JsonPropertyName("since")]
        public JsonElement? Since { get; set; }

        /// <summary>
        /// Limits the read to these kinds, any of <c>dialog</c>, <c>failure</c>,
        /// <c>documentOpened</c>, <c>documentCreated</c>, <c>documentSaved</c>,
        /// <c>documentClosing</c>, <c>documentClosed</c>, <c>logError</c>, <c>test</c>
        /// and <c>exception</c>. Leave it out or null to read every kind.
        /// </summary>
        [JsonPropertyName("kinds")]
        public string[]? Kinds { get; set; }

        /// <summary>Empty the journal after reading it. Default false.</summary>
        [JsonPropertyName("clear")]
        public bool? Clear { get; set; }

        /// <summary>
        /// A wait in milliseconds passed on with the query. Leave it out or 0 for none;
        /// up to <see cref="MaxFill"/>.
        /// </summary>
        [JsonPropertyName("fill")]
        public int? Fill { get; set; }

        /// <summary>
        /// Checks the arguments: <c>since</c> a number or an ISO time, no empty kind
        /// list, no unknown kind, <c>fill</c> between 0 and <see cref="MaxFill"/>. A bad
        /// one is reported rather than quietly replaced. Kind names are matched without
        /// case, spare blanks included, and the plan carries each kind as its fixed
        /// spelling.
        /// </summary>
        public EventPlan Parse()
        {
            // A bad since throws before fill is checked, so a call with both wrong reports only
            // since.
            var (since, afterTime) = ParseSince(Since);
            // A missing fill counts as 0, so leaving it out adds no wait.
            int fill = Fill ?? 0;
            if (fill < 0 || fill > MaxFill)
            {
                throw new McpInvalidParamsException(
                    "Argument 'fill' must be between 0 and " + MaxFill + ".");
            }

            // Kinds are checked after since and fill, so their errors come last.
            IReadOnlyCollection<string>? kinds = ParseKinds(Kinds);
            return new EventPlan(
                new EventQuery(since, afterTime, kinds, Clear ?? false), fill);
        }

        /// <summary>
        /// A missing or null <c>since</c> reads everything. A non-negative JSON number or
        /// a string of digits is a record number. Any other string must parse as a time.
        /// Anything else is refused.
        /// </summary>
        private static (long? Since, DateTimeOffset? AfterTime) ParseSince(JsonElement? since)
        {
            // A present JSON null and a missing argument are treated alike, as a read from the
            // start.
            if (since is not { } element
                || element.ValueKind == JsonValueKind.Null
                || element.ValueKind == JsonValueKind.Undefined)
            {
                return (null, null);
            }

            if (element.ValueKind == JsonValueKind.Number)
            {
                // A fractional number or one beyond the long range fails TryGetInt64 and is
                // refused like a negative one.
                if (element.TryGetInt64(out long number) && number >= 0)
                {
                    return (number, null);
                }

                throw CreateSinceException();
            }

            if (element.ValueKind == JsonValueKind.String)
            {
                // Blanks around the string are ignored, so " 42 " is record number 42.
                string value = (element.GetString() ?? string.Empty).Trim();
                // NumberStyles.None allows digits only, so "-5", "+5" and "1,000" are not record
                // numbers; "-5" then falls through to the time parse.
                if (long.TryParse(
                        value, NumberStyles.None, CultureInfo.InvariantCulture, out long number))
                {
                    return (number, null);
                }

                // An empty or blank string is refused without a time parse.
                if (value.Length > 0
                    && DateTimeOffset.TryParse(
                        value,
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeLocal,
                        out DateTimeOffset time))
                {
                    // With AssumeLocal a time without an offset is read in this computer's zone,
                    // so "2026-11-15T10:20:30" depends on where the server runs.
                    return (null, time);
                }
            }

            // Booleans, arrays, objects and strings that are neither digits nor a time all land
            // here.
            throw CreateSinceException();
        }

        /// <summary>
        /// Internal so that other code can raise the same message for a since value.
        /// </summary>
        internal static McpInvalidParamsException CreateSinceException()
        {
            return new McpInvalidParamsException(
                "Argument 'since' must be a record number (as in 'lastNumber' of the "
                + "previous answer) or a time such as 2026-11-15T10:20:30.");
        }

        /// <summary>
        /// Null when the argument is missing (every kind). Otherwise it returns the chosen
        /// kinds as the fixed spellings from <see cref="EventKinds"/>, each kept once, in
        /// the order the caller wrote them. An empty list or a kind nobody recognizes is
        /// refused, because it would answer nothing.
        /// </summary>
        private static IReadOnlyCollection<string>? ParseKinds(string[]? kinds)
        {
            if (kinds == null)
            {
                return null;
            }

            if (kinds.Length == 0)
            {
                throw new McpInvalidParamsException(
                    "Argument 'kinds' must not be empty; leave it out to read every kind.");
            }

            var result = new List<string>();
            foreach (string raw in kinds)
            {
                // Null entries and surrounding blanks are tolerated, so " Dialog " matches dialog;
                // the fixed spelling is what gets stored.
                string? kind = EventKinds.All.FirstOrDefault(
                    k => string.Equals(k, (raw ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
                if (kind == null)
                {
                    // The message quotes the raw entry as written, not the trimmed one.
                    throw new McpInvalidParamsException(
                        "Unknown kind '" + raw + "' in 'kinds'. Known kinds: "
                        + string.Join(", ", EventKinds.All) + ".");
                }

                // Duplicates such as "dialog" and "DIALOG" collapse into one entry, keeping the
                // first position.
                if (!result.Contains(kind))
                {
                    result.Add(kind);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// The events answer: the events themselves in <c>events</c>, and the state of the
    /// journal the read was taken from.
    /// </summary>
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

        /// <summary>
        /// It writes one line per event, or a note that none matched. Then come the
        /// number to pass as <c>since</c> next, the dropped and cleared counts, and a
        /// note on where the events come from.
        /// </summary>
        public static string Text(EventPage page)
        {
            var parts = new List<string>();
            if (page.Events.Count == 0)
            {
                // Total above zero means the journal has records but the filter or since excluded
                // them all.
                parts.Add("No events" + (page.Total > 0 ? $" match (the journal holds {page.Total})." : "."));
            }

            foreach (EventRecord e in page.Events)
            {
                // Invariant culture keeps the numbers and the time format independent of the
                // server's locale.
                parts.Add(string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "#{0} {1} {2} {3}",
                    e.Number,
                    e.Time.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture),
                    e.Kind,
                    e.Text));
            }

            // LastNumber is the newest number ever handed out, so the hint works even when nothing
            // matched or the journal was cleared.
            parts.Add($"Last number {page.LastNumber}: pass 'since {page.LastNumber}' to read only what "
                + "comes later.");
            if (page.Dropped > 0)
            {
                parts.Add($"{page.Dropped} older events were dropped (the journal keeps the last {page.Capacity}).");
            }

            // Cleared is null when no clear was asked, so a clear of an empty journal still
            // reports 0 records removed.
            if (page.Cleared is int cleared)
            {
                parts.Add($"The journal was cleared ({cleared} records removed).");
            }

            parts.Add("Revit events seen by this server, kept in memory in a development build only; "
                + "texts may name elements of the user's project.");
            return string.Join("\n", parts);
        }
    }
}
