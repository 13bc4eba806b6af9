namespace Lormetra.Mcp.Adapter.Timeline;

using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

/// <summary>
/// One running timeline: its name, its start (time 00:00), and the calls and marks written so far.
/// Builds the JSON lines of the log and, at the end, the chapters and steps of the text file.
/// </summary>
internal sealed class TimelineSession {
    /// <summary>Longest argument and answer text kept per call line.</summary>
    private const int MaxText = 300;

    private readonly List<(TimeSpan Offset, string Name, string? Note)> _marks = [];
    private readonly List<string> _steps = [];

    public TimelineSession(string name, string? note, DateTimeOffset startedAt) {
        Name = name;
        Note = note;
        StartedAt = startedAt;
    }

    public string Name { get; }
    public string? Note { get; }
    public DateTimeOffset StartedAt { get; }
    public int Calls { get; private set; }
    public int Marks => _marks.Count;

    public string StartLine() => Line("start", StartedAt, new JsonObject { ["name"] = Name, ["note"] = Note });

    public string CallLine(string tool, string? arguments, DateTimeOffset startedAt, TimeSpan duration, bool isError, string? answer, int bytes) {
        Calls++;
        var offset = startedAt - StartedAt;
        var shortAnswer = TimelineFormat.OneLine(answer, MaxText);
        _steps.Add($"{TimelineFormat.Offset(offset)} {tool}{(isError ? " (error)" : "")}: {TimelineFormat.OneLine(shortAnswer, 120)}");
        return Line("call", startedAt, new JsonObject {
            ["tool"] = tool,
            ["arguments"] = TimelineFormat.OneLine(arguments, MaxText),
            ["durationMs"] = (long)duration.TotalMilliseconds,
            ["isError"] = isError,
            ["answer"] = shortAnswer,
            ["bytes"] = bytes
        });
    }

    public string MarkLine(string name, string? note, DateTimeOffset time, out TimeSpan offset) {
        offset = time - StartedAt;
        _marks.Add((offset, name, note));
        _steps.Add($"{TimelineFormat.Offset(offset)} --- {name}{(note is null ? "" : ": " + note)}");
        return Line("mark", time, new JsonObject { ["name"] = name, ["note"] = note });
    }

    public string StopLine(DateTimeOffset time) =>
        Line("stop", time, new JsonObject { ["calls"] = Calls, ["marks"] = Marks });

    /// <summary>One line a chapter: "00:00 Name" first, then every mark, as a video description lists them.</summary>
    public string Chapters() {
        var text = new StringBuilder().Append("00:00 ").Append(Name);
        foreach (var mark in _marks) text.Append('\n').Append(TimelineFormat.Offset(mark.Offset)).Append(' ').Append(mark.Name);
        return text.ToString();
    }

    /// <summary>Every call and mark in order, one a line.</summary>
    public string Steps() => _steps.Count == 0 ? "(no calls)" : string.Join("\n", _steps);

    private string Line(string kind, DateTimeOffset time, JsonObject fields) {
        var line = new JsonObject {
            ["ev"] = kind,
            ["at"] = time.ToString("O", CultureInfo.InvariantCulture),
            ["offset"] = TimelineFormat.Offset(time - StartedAt),
            ["offsetSeconds"] = Math.Round((time - StartedAt).TotalSeconds, 3)
        };
        foreach (var (key, value) in fields) line[key] = value?.DeepClone();
        return line.ToJsonString();
    }
}
