namespace Lormetra.Mcp.Adapter.Timeline;

using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lormetra.Mcp.Adapter.Diagnostics;
using Lormetra.Mcp.Adapter.Routing;
using Lormetra.Mcp.Logging;

/// <summary>
/// The lormetra_timeline tool: writes a log of every tool call while a screen recording runs.
///
/// The time 00:00 is the moment 'start' is called, so hands-on test footage can be cut
/// against the log exactly and a chapter list for the video description comes at the end.
/// Files of the last sessions are kept locally; older ones are deleted when a new session
/// starts. Access is serialised with a lock because the tool may be called while a tool
/// call is still being recorded and lines must not interleave.
/// </summary>
internal sealed class TimelineService {
    /// <summary>
    /// No byte order mark, so every appended line stays valid JSON Lines and the text file opens
    /// cleanly.
    /// </summary>
    private static readonly UTF8Encoding Utf8 = new(encoderShouldEmitUTF8Identifier: false);

    private readonly string _directory;
    private readonly TimelineLimits _limits;
    private readonly int _processId;
    private readonly Func<DateTimeOffset> _now;
    private readonly McpLogger _log;
    private readonly object _lock = new();

    /// <summary>
    /// _session and _path are set together in Start and cleared together in Stop; both are only
    /// touched under _lock.
    /// </summary>
    private TimelineSession? _session;
    private string? _path;
    /// <summary>
    /// Set on the first failed append so the error is logged once per session and the stop message
    /// can mention it; reset in Start.
    /// </summary>
    private bool _writeFailed;

    public TimelineService(
        string directory, TimelineLimits limits, int processId, Func<DateTimeOffset> now, McpLogger log) {
        _directory = directory ?? throw new ArgumentNullException(nameof(directory));
        _limits = limits ?? throw new ArgumentNullException(nameof(limits));
        _processId = processId;
        _now = now ?? throw new ArgumentNullException(nameof(now));
        _log = log ?? throw new ArgumentNullException(nameof(log));
    }

    /// <summary>The current time, for recording a call's start.</summary>
    public DateTimeOffset Now => _now();

    /// <summary>Whether a timeline is running.</summary>
    public bool IsRecording {
        get { lock (_lock) return _session != null; }
    }

    /// <summary>Runs the lormetra_timeline tool for one arguments object (or null).</summary>
    public JsonElement Call(JsonElement? arguments) {
        TimelineRequest request;
        // Arguments are parsed outside the lock, since parsing touches no shared state and a bad
        // call then never waits for a recording.
        try { request = TimelineArguments.Parse(arguments); }
        catch (TimelineArgumentException exception) {
            return ToolRouter.ErrorResult(exception.Message);
        }

        // Start, Mark, Stop and Status all run under one lock, so Record cannot write a line
        // between a session's creation and its first line.
        lock (_lock) {
            return request.Action switch {
                TimelineAction.Start => Start(request),
                TimelineAction.Mark => Mark(request),
                TimelineAction.Stop => Stop(),
                _ => Status()
            };
        }
    }

    /// <summary>
    /// Records one handled tool call. Calls while nothing is recording are not logged, which
    /// keeps the chapters the length of the demonstration.
    /// </summary>
    /// <param name="tool">The tool name as the adapter knows it.</param>
    /// <param name="arguments">The arguments the caller sent, raw from the request.</param>
    /// <param name="startedAt">When the request reached the adapter.</param>
    /// <param name="duration">How long answering it took.</param>
    /// <param name="result">The JSON-RPC result element built for the call.</param>
    public void Record(string tool, JsonElement? arguments, DateTimeOffset startedAt, TimeSpan duration, JsonElement result) {
        lock (_lock) {
            if (_session == null) return;
            // Only a literal true counts as an error; a missing flag or any other value is logged
            // as a success.
            var isError = result.TryGetProperty("isError", out var flag) && flag.ValueKind == JsonValueKind.True;
            var line = _session.CallLine(
                tool, arguments?.GetRawText(), startedAt, duration, isError, TextOf(result),
                CallMetrics.BytesOf(result));
            // Append is called while the lock is held, so lines from concurrent calls are written
            // whole and in order.
            Append(line);
        }
    }

    /// <summary>
    /// Deletes expired timeline files without starting a recording. The adapter calls this
    /// once while it starts: an abandoned recording (its file's time has run out) must not keep
    /// its files forever, even if no new timeline is started later. Starting one cleans anyway.
    /// </summary>
    public void CleanExpired() {
        lock (_lock) CleanExpiredLocked();
    }

    /// <summary>
    /// Stops a running timeline when the adapter stops without the caller having called
    /// action 'stop' first: the closing line and the chapters file are written as usual.
    /// </summary>
    public void Finish() {
        lock (_lock) {
            // Stop is private and expects the lock to be held, which is why Finish takes it first.
            if (_session != null) Stop();
        }
    }

    private JsonElement Start(TimelineRequest request) {
        if (_session != null) {
            return ToolRouter.ErrorResult(
                "A timeline is already running (" + _path + "). Call lormetra_timeline with action 'stop' first.");
        }

        try {
            // Cleaning runs before the new file exists, so the new session can never be chosen for
            // deletion.
            CleanExpiredLocked();
            Directory.CreateDirectory(_directory);
            var time = _now();
            // Another adapter may have written a file for this very second and PID; never overwrite one.
            var existing = ListFiles().Select(f => f.Name).ToArray();
            string baseName;
            var number = 1;
            // The number starts at 1 and rises until the base name matches no existing session,
            // .jsonl or .txt alike; with no files the first try is kept.
            do {
                baseName = TimelineFiles.BaseName(_processId, time, number++);
            } while (existing.Any(n => TimelineFiles.SessionOf(n) == baseName));

            var session = new TimelineSession(request.Name ?? "Recording", request.Note, time);
            var path = Path.Combine(_directory, baseName + TimelineFiles.LogExtension);
            // WriteAllText creates the file, so the start line is always the first line of the
            // log.
            File.WriteAllText(path, session.StartLine() + "\n", Utf8);
            // The session becomes current only after its file was written; on a failure the
            // service stays idle and Record logs nothing.
            _session = session;
            _path = path;
            _writeFailed = false;
            _log.Info("TimelineStarted", "Timeline '{Name}' started: {Path}", session.Name, path);
            return Result(
                $"Timeline '{session.Name}' started; time 00:00 is now. Every tool call is written to {path} (with its " +
                "arguments and a short answer) until you call lormetra_timeline with action 'stop'. Start the screen recording " +
                "close to this moment and compare the first visible event with the log to line them up.",
                new JsonObject {
                    ["recording"] = true,
                    ["name"] = session.Name,
                    ["path"] = path,
                    ["startedAt"] = time.ToString("O", CultureInfo.InvariantCulture)
                });
        } catch (Exception error) when (error is IOException or UnauthorizedAccessException) {
            _log.Error("TimelineFailed", error, "Timeline could not be started in {Folder}: {Error}", _directory, error.Message);
            return ToolRouter.ErrorResult("The timeline could not be started: " + error.Message);
        }
    }

    private JsonElement Mark(TimelineRequest request) {
        if (_session == null) {
            return ToolRouter.ErrorResult("No timeline is running. Call lormetra_timeline with action 'start' first.");
        }

        var time = _now();
        // Parse rejects 'mark' without a name, so Name is not null here.
        var line = _session.MarkLine(request.Name!, request.Note, time, out var offset);
        Append(line);
        var shown = TimelineFormat.Offset(offset);
        return Result($"Mark '{request.Name}' at {shown}.", new JsonObject {
            ["mark"] = request.Name,
            ["offset"] = shown,
            ["offsetSeconds"] = Math.Round(offset.TotalSeconds, 3)
        });
    }

    private JsonElement Stop() {
        if (_session == null || _path == null) return ToolRouter.ErrorResult("No timeline is running.");
        var session = _session;
        var path = _path;
        var time = _now();

        // The closing line goes to the log before the chapters file, so a failing text file still
        // leaves a complete log.
        Append(session.StopLine(time));
        var textPath = Path.ChangeExtension(path, TimelineFiles.TextExtension);
        string? textError = null;
        try {
            File.WriteAllText(
                textPath,
                "Chapters (for a video description)\n" + session.Chapters() + "\n\nSteps\n" + session.Steps() + "\n",
                Utf8);
        } catch (Exception error) when (error is IOException or UnauthorizedAccessException) {
            _log.Error("TimelineFailed", error, "Timeline text file {Path} could not be written: {Error}", textPath, error.Message);
            textError = error.Message;
        }

        // The session is cleared even when the text file failed, so a new 'start' is always
        // possible after 'stop'.
        _session = null;
        _path = null;

        // For example, a start at 10:00:00 and a stop at 10:02:05.4 give 02:05 in the text and
        // 125.4 seconds in the structured result.
        var total = time - session.StartedAt;
        _log.Info("TimelineStopped", "Timeline '{Name}' stopped after {Seconds} s with {Calls} call(s) and {Marks} mark(s)",
            session.Name, (int)total.TotalSeconds, session.Calls, session.Marks);
        var text = new StringBuilder()
            .Append("Timeline '").Append(session.Name).Append("' stopped after ")
            .Append(TimelineFormat.Offset(total)).Append(": ").Append(session.Calls.ToString(CultureInfo.InvariantCulture))
            .Append(" call(s), ").Append(session.Marks.ToString(CultureInfo.InvariantCulture)).Append(" mark(s). Log: ")
            .Append(path).Append('.');
        if (textError == null) {
            text.Append(" Chapters and steps: ").Append(textPath).Append('.');
        } else {
            text.Append(" The chapters file could not be written (").Append(textError)
                .Append("); the chapters are below.");
        }
        // _writeFailed stays set after the session is cleared; it is only reset by the next Start.
        if (_writeFailed) text.Append(" Some lines could not be written to the log; see the adapter log.");
        text.Append("\nChapters:\n").Append(session.Chapters());
        var structured = new JsonObject {
            ["recording"] = false,
            ["name"] = session.Name,
            ["path"] = path,
            ["durationSeconds"] = Math.Round(total.TotalSeconds, 3),
            ["calls"] = session.Calls,
            ["marks"] = session.Marks,
            ["chapters"] = session.Chapters()
        };
        if (textError == null) structured["textPath"] = textPath;
        return Result(text.ToString(), structured);
    }

    private JsonElement Status() {
        if (_session == null) return Result("No timeline is running.", new JsonObject { ["recording"] = false });
        var elapsed = _now() - _session.StartedAt;
        return Result(
            $"Timeline '{_session.Name}' is running for {TimelineFormat.Offset(elapsed)}: {_session.Calls} call(s), " +
            $"{_session.Marks} mark(s). Log: {_path}.",
            new JsonObject {
                ["recording"] = true,
                ["name"] = _session.Name,
                ["path"] = _path,
                ["elapsed"] = TimelineFormat.Offset(elapsed),
                ["calls"] = _session.Calls,
                ["marks"] = _session.Marks
            });
    }

    private void Append(string line) {
        // Without a running session there is no file, and the line is dropped without an error.
        if (_path == null) return;
        try {
            File.AppendAllText(_path, line + "\n", Utf8);
        } catch (Exception error) when (error is IOException or UnauthorizedAccessException) {
            // Write errors are swallowed so that a full disk never fails the tool call being
            // recorded.
            if (!_writeFailed) _log.Error("TimelineFailed", error, "Timeline {Path} could not be written: {Error}", _path, error.Message);
            _writeFailed = true;
        }
    }

    private void CleanExpiredLocked() {
        // The running session's base name is passed on so its files are never selected, even when
        // they are old.
        var running = _path == null ? null : TimelineFiles.SessionOf(Path.GetFileName(_path));
        var files = ListFiles().Select(f => new TimelineFileInfo(f.Name, new DateTimeOffset(f.LastWriteTimeUtc, TimeSpan.Zero))).ToArray();
        // _now() is used instead of the system clock, so expiry follows the same clock as the log
        // offsets.
        var expired = TimelineFiles.SelectExpired(files, _now(), _limits, running);
        var deleted = 0;
        foreach (var name in expired) {
            // Only this tool's own files are ever deleted.
            if (!TimelineFiles.IsOwnFile(name)) continue;
            try {
                File.Delete(Path.Combine(_directory, name));
                deleted++;
            } catch (Exception error) when (error is IOException or UnauthorizedAccessException) {
                _log.Warning("TimelineCleanupFailed", "Timeline file {File} could not be deleted: {Error}", name, error.Message);
            }
        }
        if (deleted > 0) _log.Info("TimelineCleanup", "Deleted {Count} old timeline file(s) from {Folder}", deleted, _directory);
    }

    private FileInfo[] ListFiles() {
        try {
            // A missing folder yields no files instead of an error, so cleaning before the first
            // start does nothing.
            return Directory.Exists(_directory)
                ? new DirectoryInfo(_directory)
                    .GetFiles("lormetra-timeline-*", SearchOption.TopDirectoryOnly)
                    .Where(f => TimelineFiles.IsOwnFile(f.Name))
                    .ToArray()
                : [];
        } catch (Exception error) when (error is IOException or UnauthorizedAccessException) {
            _log.Warning("TimelineFolderUnreadable", "Timeline folder {Folder} could not be read: {Error}", _directory, error.Message);
            return [];
        }
    }

    private static string? TextOf(JsonElement result) {
        if (!result.TryGetProperty("content", out var content) || content.ValueKind != JsonValueKind.Array ||
            content.GetArrayLength() <= 0 || !content[0].TryGetProperty("text", out var text) ||
            text.ValueKind != JsonValueKind.String) return null;
        return text.GetString();
    }

    private static JsonElement Result(string text, JsonObject structured) {
        var body = new JsonObject {
            ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = text }),
            ["structuredContent"] = structured,
            ["isError"] = false
        };
        // The tree is serialised and parsed again because the caller needs a JsonElement; Clone
        // keeps it alive after the document is disposed.
        using var document = JsonDocument.Parse(body.ToJsonString());
        return document.RootElement.Clone();
    }
}
