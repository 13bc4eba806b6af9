namespace Lormetra.Mcp.Adapter.Timeline;

using System.Globalization;
using System.Text;

/// <summary>
/// Readable forms of points in time for the timeline: the offset from 'start' and the
/// one-line summaries of arguments and answers. Pure functions, so tests never need a
/// server or a clock.
/// </summary>
internal static class TimelineFormat {
    /// <summary>The offset from the start in mm:ss, from one hour on h:mm:ss.</summary>
    public static string Offset(TimeSpan time) {
        // Negative spans show as 00:00 and fractions are cut off, so 59.9 s shows as 00:59 and
        // 3725 s as 1:02:05.
        var seconds = (long)Math.Floor(Math.Max(0, time.TotalSeconds));
        var hours = seconds / 3600;
        var minutes = seconds % 3600 / 60;
        var rest = seconds % 60;
        return hours <= 0
            ? string.Create(CultureInfo.InvariantCulture, $"{minutes:00}:{rest:00}")
            : string.Create(CultureInfo.InvariantCulture, $"{hours}:{minutes:00}:{rest:00}");
    }

    /// <summary>Collapses whitespace (including line breaks) and cuts the text at a number of characters.</summary>
    public static string OneLine(string? text, int maxLength) {
        if (string.IsNullOrEmpty(text)) return string.Empty;
        var result = new StringBuilder(text.Length);
        var pending = false;
        foreach (var ch in text) {
            if (char.IsWhiteSpace(ch)) {
                // Leading whitespace sets no pending space, and trailing whitespace never adds
                // one, because the space is written only before the next visible character.
                pending = result.Length > 0;
                continue;
            }
            if (pending) { result.Append(' '); pending = false; }
            result.Append(ch);
        }
        // The cut counts collapsed characters, and the added "..." makes the result up to three
        // characters longer than maxLength.
        return result.Length <= maxLength ? result.ToString() : result.ToString(0, maxLength) + "...";
    }
}
