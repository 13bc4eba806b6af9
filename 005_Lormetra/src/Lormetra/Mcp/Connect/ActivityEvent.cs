using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace Lormetra.Mcp.Connect
{
    /// <summary>
    /// One line of the activity feed. <see cref="EventKind"/> is "call" for a finished tool
    /// call and "state" for a Lormetra state change, which carries no id, tool or plugin.
    /// </summary>
    internal sealed class ActivityEvent
    {
        /// <summary>
        /// Event time as an offset-valued ISO 8601 string.
        /// </summary>
        [JsonPropertyName("ts")]
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Event kind: "call" or "state".
        /// </summary>
        [JsonPropertyName("ev")]
        public string EventKind { get; set; } = string.Empty;

        /// <summary>
        /// The Revit process that wrote this line, used to tell two instances apart.
        /// </summary>
        [JsonPropertyName("pid")]
        public int? RevitProcessId { get; set; }

        /// <summary>
        /// Call identifier, empty for a state event.
        /// </summary>
        [JsonPropertyName("id")]
        public string CallId { get; set; } = string.Empty;

        /// <summary>
        /// The tool the call invoked, empty for a state event.
        /// </summary>
        [JsonPropertyName("tool")]
        public string Tool { get; set; } = string.Empty;

        /// <summary>
        /// The plugin that handled the call, empty for a state event.
        /// </summary>
        [JsonPropertyName("plugin")]
        public string PluginId { get; set; } = string.Empty;

        /// <summary>
        /// Outcome status for a call: "success", or the lower-case McpStatus name.
        /// Empty for a state event.
        /// </summary>
        [JsonPropertyName("status")]
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// Duration of the call in milliseconds, null for a state event.
        /// </summary>
        [JsonPropertyName("ms")]
        public long? DurationMs { get; set; }

        /// <summary>
        /// The short form reply text, a <see cref="ActivityText.Sanitize"/> preview for a
        /// call. Null for a state event.
        /// </summary>
        [JsonPropertyName("summary")]
        public string Summary { get; set; }
    }

    /// <summary>
    /// Pure text cleanup for the feed, with no Revit, UI or file references: one line,
    /// bounded length, no local paths rendered for a non-technical reader.
    /// </summary>
    internal static class ActivityText
    {
        /// <summary>
        /// Windows local drive path, "C:\..." through "Z:\...". Stops before any
        /// character that ends a quoted path or a parameter list.
        /// </summary>
        private static readonly Regex DrivePath = new Regex(@"[A-Za-z]:\\[^\s""'<>|*?]+", RegexOptions.CultureInvariant);

        /// <summary>
        /// UNC path, "\\server\share\..." or "\\?\...". Stops before any character
        /// that ends a quoted path or a parameter list.
        /// </summary>
        private static readonly Regex UncPath = new Regex(@"\\\\[^\s""'<>|*?\\]+\\[^\s""'<>|*?]+", RegexOptions.CultureInvariant);

        /// <summary>
        /// Default maximum summary length in characters, before the "..." suffix.
        /// </summary>
        public const int DefaultMaxLength = 160;

        /// <summary>
        /// One line of plain text, bounded length: no paths rendered (each found
        /// path becomes its file name, or "&lt;path&gt;" past the last separator),
        /// tabs, newlines and control characters as single spaces, leading and
        /// trailing whitespace trimmed, "..." appended when <paramref name="maxLength"/>
        /// cuts it. Returns null for null, empty and whitespace-only input.
        /// </summary>
        /// <param name="text">The text to clean, or null.</param>
        /// <param name="maxLength">Maximum result length in characters, before "...".</param>
        /// <returns>The cleaned text, or null if there is nothing left.</returns>
        public static string Sanitize(string text, int maxLength = DefaultMaxLength)
        {
            // Null, empty and whitespace-only input all give null, so callers can leave the
            // summary out.
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // UNC paths are replaced first, because a drive-path match found inside a UNC text
            // would otherwise break its replacement apart.
            string replaced = UncPath.Replace(text, ReplacePath);
            replaced = DrivePath.Replace(replaced, ReplacePath);

            // Control characters, tabs and newlines collapse to one space, with
            // leading and trailing whitespace trimmed by never starting a run of
            // spaces and never ending one.
            var collapsed = new StringBuilder(replaced.Length);
            bool pendingSpace = false;
            foreach (char ch in replaced)
            {
                if (char.IsWhiteSpace(ch) || char.IsControl(ch))
                {
                    // A space is only owed once visible text exists, which drops leading
                    // whitespace. A run that is never followed by visible text is never written,
                    // which drops trailing whitespace.
                    pendingSpace = collapsed.Length > 0;
                    continue;
                }

                if (pendingSpace)
                {
                    collapsed.Append(' ');
                    pendingSpace = false;
                }

                collapsed.Append(ch);
            }

            if (collapsed.Length == 0)
            {
                return null;
            }

            if (collapsed.Length <= maxLength)
            {
                return collapsed.ToString();
            }

            // Never cut between the two halves of a surrogate pair.
            int cut = maxLength;
            // If the cut would keep a high surrogate without its partner, the cut moves one
            // character earlier. For example, with maxLength 160 and a high surrogate at index
            // 159, 159 characters are kept before "...".
            if (cut > 0 && char.IsHighSurrogate(collapsed[cut - 1]))
            {
                cut--;
            }

            return collapsed.ToString(0, cut) + "...";
        }

        /// <summary>
        /// A feed timestamp with explicit offset, "2026-07-14T14:32:05.123+03:00".
        /// </summary>
        /// <param name="time">Any time value; its offset is kept as is.</param>
        public static string FormatTimestamp(DateTimeOffset time)
            => time.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture);

        private static string ReplacePath(Match match)
        {
            // Trailing separators are trimmed so that a folder path ending in "\" is judged by its
            // last folder name.
            string path = match.Value.TrimEnd('\\', '/');
            int lastSeparator = path.LastIndexOf('\\');
            if (lastSeparator >= 0 && lastSeparator + 1 < path.Length)
            {
                string fileName = path.Substring(lastSeparator + 1);
                // Only a name with a dot after its first character is kept as a file name. A bare
                // folder name or a dotfile such as ".git" becomes "<path>".
                if (fileName.IndexOf('.') > 0)
                {
                    return fileName;
                }
            }

            return "<path>";
        }
    }

    /// <summary>
    /// Reads the activity feed's .jsonl files under the same state root as the version
    /// 0.3.5 snapshots. A missing directory is empty history, a torn trailing line is
    /// skipped until complete. The directory's files are retained 7 days.
    /// </summary>
    internal sealed class ActivityFeed
    {
        /// <summary>
        /// Serializer settings for feed lines: no indentation, unsafe relaxed escaping
        /// and null handling that match <see cref="ActivityWriter"/>'s output.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        /// <summary>
        /// UTF-8 without byte-order mark: one byte position is one character.
        /// </summary>
        private static readonly UTF8Encoding Utf8NoBom = new UTF8Encoding(false);

        /// <summary>
        /// Recognizes this feed's own daily file names: "activity-" + yyyyMMdd + ".jsonl".
        /// </summary>
        private static readonly Regex OwnFileRegex = new Regex(@"^activity-(\d{8})\.jsonl$", RegexOptions.CultureInvariant);

        /// <summary>
        /// _writeLock is not used by any of the reads here.
        /// </summary>
        private readonly object _writeLock = new object();

        /// <summary>
        /// Default number of days a feed file is kept before a writer prunes it.
        /// </summary>
        public const int DefaultRetentionDays = 7;

        /// <param name="directory">Feed directory, no write happens here.</param>
        public ActivityFeed(string directory)
        {
            DirectoryPath = directory ?? throw new ArgumentNullException(nameof(directory));
        }

        /// <summary>
        /// Feed directory.
        /// </summary>
        public string DirectoryPath { get; }

        /// <summary>
        /// The feed's production directory under the 0.3.5 state root: LORMETRA_MCP_STATE_DIR
        /// when set and non-empty, else %LOCALAPPDATA%\Lormetra\Mcp\activity.
        /// </summary>
        public static ActivityFeed Default()
        {
            string fromVariable = DefaultDirectoryFor(Environment.GetEnvironmentVariable);
            return new ActivityFeed(fromVariable);
        }

        /// <summary>
        /// The production directory for a given environment, a seam for tests: pass a
        /// fake <c>getVariable</c> instead of the real process environment.
        /// </summary>
        public static string DefaultDirectoryFor(Func<string, string> getVariable)
        {
            string overrideDirectory = getVariable("LORMETRA_MCP_STATE_DIR");
            string root = overrideDirectory is { Length: > 0 }
                ? overrideDirectory
                : Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Lormetra",
                    "Mcp");

            string feed = Path.Combine(root, "activity");
            return feed;
        }

        /// <summary>
        /// One day's file path, "activity-yyyyMMdd.jsonl" in the invariant calendar,
        /// from the argument's own calendar day.
        /// </summary>
        /// <param name="localOrOffsetDate">A date whose calendar day names the file.</param>
        /// <returns>The full file path.</returns>
        public string FilePathFor(DateTime localOrOffsetDate)
        {
            string fileName = "activity-" + localOrOffsetDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".jsonl";
            return Path.Combine(DirectoryPath, fileName);
        }

        /// <summary>
        /// Events appended after byte offset <paramref name="byteOffset"/>, then the
        /// offset after the last complete line, so the next read starts there. A missing
        /// file is empty history, a trailing line with no newline is not yet counted. The
        /// three ways a wrong offset arrives are handled: negative or past the end resets
        /// to 0, landing on a line's middle (or carrying an offset left over from
        /// yesterday's now-empty file, which the end check does not catch) gives a line
        /// that does not parse, which is skipped and must not penalize the lines around
        /// it. Sharing the file with other writers is by design: the file is opened with
        /// read, write and delete share, so the Revit writer's append-only handle is never blocked.
        /// </summary>
        /// <param name="date">Day whose file is read.</param>
        /// <param name="byteOffset">Offset to read from, updated in place.</param>
        public IReadOnlyList<ActivityEvent> ReadNew(DateTime date, ref long byteOffset)
        {
            string path = FilePathFor(date);
            if (!File.Exists(path))
            {
                // A missing file resets the caller's offset to 0, so a day file that is deleted
                // and then recreated is read from its start.
                byteOffset = 0;
                return Array.Empty<ActivityEvent>();
            }

            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                // Checking against the length rejects offsets beyond the file, such as one left
                // from a longer file. An offset that lands inside a shorter file is not detected
                // here; ParseLines skips the garbled first line that results.
                bool offsetInvalid = byteOffset < 0 || byteOffset > stream.Length;
                if (offsetInvalid)
                {
                    byteOffset = 0;
                }

                if (byteOffset == stream.Length)
                {
                    return Array.Empty<ActivityEvent>();
                }

                stream.Seek(byteOffset, SeekOrigin.Begin);
                // checked makes a file with more than int.MaxValue unread bytes throw
                // OverflowException rather than wrap into a negative buffer size.
                int count = checked((int)(stream.Length - byteOffset));
                var buffer = new byte[count];
                int read = 0;
                while (read < count)
                {
                    int n = stream.Read(buffer, read, count - read);
                    // A zero-byte read means the file became shorter while it was being read; only
                    // the bytes already read are used.
                    if (n == 0)
                    {
                        break;
                    }

                    read += n;
                }

                if (read == 0)
                {
                    return Array.Empty<ActivityEvent>();
                }

                // Everything up to and including the last newline read parses as
                // complete lines. A trailing fragment stays for the next read.
                int lastNewline = Array.LastIndexOf(buffer, (byte)'\n', read - 1);
                if (lastNewline < 0)
                {
                    return Array.Empty<ActivityEvent>();
                }

                int completeLength = lastNewline + 1;
                byteOffset = byteOffset + completeLength;
                // Because the cut is taken just after a newline byte, a UTF-8 multi-byte sequence
                // is never split, since those bytes are never 0x0A.
                string text = Utf8NoBom.GetString(buffer, 0, completeLength);
                IReadOnlyList<ActivityEvent> events = ParseLines(text);
                return events;
            }
        }

        private static IReadOnlyList<ActivityEvent> ParseLines(string text)
        {
            var events = new List<ActivityEvent>();
            using (var reader = new StringReader(text))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }

                    try
                    {
                        // The default serializer options are used here, not JsonOptions; reading
                        // depends on the JsonPropertyName attributes and is not affected by the
                        // encoder setting.
                        ActivityEvent ev = JsonSerializer.Deserialize<ActivityEvent>(line);
                        // A line must have both a kind and a tool to be kept. Because a state
                        // event carries an empty Tool, state lines are dropped here along with
                        // records that fail validation.
                        bool valid = ev != null && !string.IsNullOrEmpty(ev.EventKind) && !string.IsNullOrEmpty(ev.Tool);
                        if (valid)
                        {
                            events.Add(ev);
                        }
                    }
                    catch (JsonException)
                    {
                        // A line that does not parse is skipped.
                    }
                }
            }

            return events;
        }
    }

    /// <summary>
    /// One plugin in the filter's checklist, pinned between "All plugins" and a day's
    /// feed: lookup "lormetra.main" with display name "Main" when it is on the state file
    /// or has feed events that day, lookup "lormetra.gone" with display name "lormetra.gone"
    /// when neither (leftover vocabulary a filter choice must still name), a blank
    /// lookup "" with display name "-" for feed events with no plugin.
    /// </summary>
    /// <param name="PluginId">Lookup key for an event's plugin id, or "" to match
    /// events with a blank plugin id (the call+no-plugin row's option).</param>
    /// <param name="DisplayName">Human label in the filter's checklist, never used as
    /// a lookup key.</param>
    internal sealed record ActivityPluginFilterOption(string PluginId, string DisplayName);
}
