namespace Lormetra.Mcp.Adapter.Timeline;

using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>A file of the timeline folder with its last change.</summary>
/// <param name="Name">The file name within the timeline folder.</param>
/// <param name="Modified">When the file was last changed.</param>
internal readonly record struct TimelineFileInfo(string Name, DateTimeOffset Modified);

/// <summary>File names of the timeline logs and the rule which old files are deleted.</summary>
internal static class TimelineFiles {
    /// <summary>The extension of the machine-readable log; its base name names the session.</summary>
    public const string LogExtension = ".jsonl";

    /// <summary>The extension of the chapter and step text file together with a log.</summary>
    public const string TextExtension = ".txt";

    /// <summary>
    /// Group 1 is the shared base name of a session's .jsonl and .txt; \z rules out a trailing line
    /// break, which $ would accept.
    /// </summary>
    private static readonly Regex Own = new(
        @"^(lormetra-timeline-[0-9]{1,10}-[0-9]{8}-[0-9]{6}-[0-9]{1,9})(\" + LogExtension + @"|\" + TextExtension + @")\z",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// The base name of a session's files: the adapter's process, the start of the recording
    /// in UTC and a number within that second, so sessions sort and never collide.
    /// </summary>
    public static string BaseName(int processId, DateTimeOffset time, int number)
        => "lormetra-timeline-"
           + processId.ToString(CultureInfo.InvariantCulture) + "-"
           + time.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + "-"
           + number.ToString(CultureInfo.InvariantCulture);

    /// <summary>Whether a file name (without folder) is one of this tool's own and so eligible for deletion.</summary>
    public static bool IsOwnFile(string? name) => name is not null && Own.IsMatch(name);

    /// <summary>The session a file belongs to (the shared base name), or null for a name that is not ours.</summary>
    public static string? SessionOf(string? name) {
        var match = name is null ? null : Own.Match(name);
        return match is { Success: true } ? match.Groups[1].Value : null;
    }

    /// <summary>
    /// The files of the old sessions that are deleted when a new session starts: after the
    /// newest <see cref="TimelineLimits.MaxSessions"/> sessions and from the first session
    /// older than the age. An expired session takes all of its files along, so a text file
    /// never outlives its machine-readable log. A running session is never deleted and
    /// counts within the limit. Only this tool's own file names are ever returned.
    /// </summary>
    /// <param name="files">All files of the timeline folder with their last change.</param>
    /// <param name="now">The current time.</param>
    /// <param name="limits">The retention limits.</param>
    /// <param name="runningSession">The session of the running timeline, or null.</param>
    public static IReadOnlyList<string> SelectExpired(
        IEnumerable<TimelineFileInfo> files, DateTimeOffset now, TimelineLimits limits, string? runningSession) {
        // Files of the adapter's own naming only; everything else in the folder is not ours.
        var sessions = files
            .Select(f => (file: f, session: SessionOf(f.Name)))
            .Where(x => x.session is not null && x.session != runningSession)
            .GroupBy(x => x.session!)
            .Select(g => (session: g.Key, modified: g.Max(x => x.file.Modified), names: g.Select(x => x.file.Name).ToArray()))
            .OrderByDescending(s => s.modified)
            .ThenByDescending(s => s.session, StringComparer.Ordinal)    // deterministic when times are equal
            .ToArray();

        // A running session takes one slot of the limit; with MaxSessions 20, the 19 newest
        // finished sessions are kept beside it.
        var keep = runningSession is null ? limits.MaxSessions : Math.Max(0, limits.MaxSessions - 1);
        var result = new List<string>();
        var expired = false;
        for (var i = 0; i < sessions.Length; i++) {
            // Once a session is out (by count or by age) every older one goes too.
            expired |= i >= keep || now - sessions[i].modified > limits.MaxAge;
            if (expired) result.AddRange(sessions[i].names);
        }
        return result;
    }
}
