using System;
using System.Text.Json.Serialization;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// One Revit event as the journal keeps it. It holds a number that never repeats,
    /// the time the event was recorded, its kind, and its cleaned text.
    /// </summary>
    internal sealed class EventRecord
    {
        public EventRecord(
            long number,
            DateTimeOffset time,
            string kind,
            string text)
        {
            // The constructor keeps values as given; cleaning and numbering happen in
            // EventRing.Add.
            Number = number;
            Time = time;
            Kind = kind;
            Text = text;
        }

        /// <summary>
        /// Serialized as "n", the name the since argument refers to.
        /// </summary>
        [JsonPropertyName("n")]
        public long Number { get; }

        [JsonPropertyName("time")]
        public DateTimeOffset Time { get; }

        [JsonPropertyName("kind")]
        public string Kind { get; }

        [JsonPropertyName("text")]
        public string Text { get; }
    }
}
