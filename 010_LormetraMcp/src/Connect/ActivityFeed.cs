using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace Lormetra.Mcp.Connect;

/// <summary>
/// Day files of MCP tool call activity.
/// <para>
/// The folder is <c>%LOCALAPPDATA%\Lormetra\Mcp\activity</c> unless <c>LORMETRA_MCP_STATE_DIR</c> points elsewhere.
/// Files are named <c>activity-YYYYMMDD.jsonl</c>, one JSON line per event, UTF-8 without BOM,
/// date from the event's own timestamp.
/// </para>
/// </summary>
internal sealed class ActivityFeed
{
    /// <summary>Day files older than this are deleted by cleanup.</summary>
    public const int DefaultRetentionDays = 7;

    /// <summary>
    /// No BOM, so every line appended to a day file, including the first, is plain JSON.
    /// </summary>
    private static readonly UTF8Encoding Utf8NoBom = new(false);

    /// <summary>Day files of exactly this pattern belong to the feed; retention never deletes other files in the folder.</summary>
    private static readonly Regex OwnFileRegex = new(@"^activity-(\d{8})\.jsonl$", RegexOptions.CultureInvariant);

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, // keep non-ASCII in summaries readable in the file
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    private readonly object _writeLock = new();

    public ActivityFeed(string directory)
    {
        DirectoryPath = directory ?? throw new ArgumentNullException(nameof(directory));
    }

    /// <summary>The <c>activity</c> folder; created on the first write.</summary>
    public string DirectoryPath { get; }

    public static ActivityFeed Default() => new(DefaultDirectoryFor(Environment.GetEnvironmentVariable));

    /// <summary>
    /// The activity folder for a given environment: <c>LORMETRA_MCP_STATE_DIR</c> when set to something
    /// non-empty, otherwise <c>%LOCALAPPDATA%\Lormetra\Mcp\activity</c>.
    /// </summary>
    public static string DefaultDirectoryFor(Func<string, string?> getVariable)
    {
        var overrideDirectory = getVariable("LORMETRA_MCP_STATE_DIR");
        var stateRoot = string.IsNullOrEmpty(overrideDirectory)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lormetra", "Mcp")
            : overrideDirectory!;
        return Path.Combine(stateRoot, "activity");
    }

    /// <summary>In which file an event with this date is written. The date of the event's own timestamp is passed.</summary>
    public string FilePathFor(DateTime localOrOffsetDate) =>
        Path.Combine(DirectoryPath, "activity-" + localOrOffsetDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".jsonl");

    /// <summary>
    /// Appends one event as one line. An append failure that persists after a few retries escapes to the caller.
    /// </summary>
    public void Append(ActivityEvent entry)
    {
        if (entry == null) throw new ArgumentNullException(nameof(entry));

        // One event becomes one serialized line with a trailing newline, so readers can split the
        // file on newlines.
        var line = JsonSerializer.Serialize(entry, JsonOptions) + "\n";
        var bytes = Utf8NoBom.GetBytes(line);
        var file = FilePathFor(entry.Timestamp.Date);

        lock (_writeLock)
        {
            // The directory is created only on the first write, so reading does not create a stray folder.
            Directory.CreateDirectory(DirectoryPath);
            // There are three retries 5 ms apart; a fourth IOException escapes to the caller.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    // The shared read and delete modes let readers and cleanup open the file while
                    // a write is in progress.
                    using var stream = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                    stream.Write(bytes, 0, bytes.Length);
                    return;
                }
                catch (IOException) when (attempt < 3)
                {
                    Thread.Sleep(5);
                }
            }
        }
    }

    /// <summary>
    /// Reads the complete lines written into the day's file after <paramref name="byteOffset"/> and
    /// advances the offset past them. A line still being written is kept for the next call.
    /// </summary>
    public IReadOnlyList<ActivityEvent> ReadNew(DateTime date, ref long byteOffset)
    {
        var file = FilePathFor(date);
        if (!File.Exists(file))
        {
            // A missing file resets the offset, so a file that is later created is read from its
            // start.
            byteOffset = 0;
            return Array.Empty<ActivityEvent>();
        }

        using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        // A smaller file than the offset means the file was replaced; start over.
        if (byteOffset < 0 || byteOffset > stream.Length) byteOffset = 0;
        if (byteOffset == stream.Length) return Array.Empty<ActivityEvent>();
        stream.Seek(byteOffset, SeekOrigin.Begin);
        // checked throws rather than wrapping when more than 2 GB of new data is waiting.
        var count = checked((int)(stream.Length - byteOffset));
        var newBytes = new byte[count];
        var read = 0;
        while (read < count)
        {
            var n = stream.Read(newBytes, read, count - read);
            if (n == 0) break;
            read += n;
        }
        if (read == 0) return Array.Empty<ActivityEvent>();

        // Only complete lines; the tail may still be mid-write and will arrive whole on a later call.
        var lastNewline = Array.LastIndexOf(newBytes, (byte)'\n', read - 1);
        if (lastNewline < 0) return Array.Empty<ActivityEvent>();
        var completeLength = lastNewline + 1;
        byteOffset += completeLength;
        return ParseLines(Utf8NoBom.GetString(newBytes, 0, completeLength));
    }

    /// <summary>
    /// Every event of the most recent days, oldest first, at most <paramref name="maxEvents"/> of the newest.
    /// Files that cannot be read are skipped.
    /// </summary>
    public IReadOnlyList<ActivityEvent> ReadRecent(DateTimeOffset now, int daysBack = 2, int maxEvents = 500)
    {
        if (daysBack < 1 || maxEvents < 1 || !Directory.Exists(DirectoryPath)) return Array.Empty<ActivityEvent>();
        var result = new List<ActivityEvent>();
        // Goes from the oldest day to today, so events come out oldest first.
        for (var i = daysBack - 1; i >= 0; i--)
        {
            var date = now.Date.AddDays(-i);
            var byteOffset = 0L;
            try { result.AddRange(ReadNew(date, ref byteOffset)); }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { }
        }
        if (result.Count <= maxEvents) return result;
        var skip = result.Count - maxEvents;
        // The newest maxEvents are kept, e.g. 620 events with a limit of 500 skip the first 120.
        return result.GetRange(skip, maxEvents);
    }

    /// <summary>
    /// Deletes day files that are older than retentionDays: today and the days before it
    /// that fall inside the retention window stay, everything earlier is removed. Only names matching
    /// <see cref="OwnFileRegex"/> are touched, and one inaccessible file never stops the pass.
    /// </summary>
    public void CleanExpired(int retentionDays, DateTimeOffset now)
    {
        if (retentionDays < 1 || !Directory.Exists(DirectoryPath)) return;

        // With retentionDays 7, the cutoff is six days before today, so seven calendar days
        // including today are kept.
        var cutoff = now.Date.AddDays(-(retentionDays - 1));
        foreach (var file in Directory.GetFiles(DirectoryPath, "activity-*.jsonl"))
        {
            var match = OwnFileRegex.Match(Path.GetFileName(file));
            if (!match.Success) continue;
            // Names with eight digits that are not a real date, such as 20241345, are left alone.
            if (!DateTime.TryParseExact(match.Groups[1].Value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)) continue;
            if (day >= cutoff) continue;

            try
            {
                File.Delete(file);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { }
        }
    }

    /// <summary>
    /// Removes every day file.
    /// </summary>
    public void ClearAll()
    {
        if (!Directory.Exists(DirectoryPath)) return;
        // Unlike cleanup, this does not check the date pattern, so every file matching the
        // wildcard is deleted.
        foreach (var file in Directory.GetFiles(DirectoryPath, "activity-*.jsonl"))
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { } // cleanup is best-effort
        }
    }

    private static IReadOnlyList<ActivityEvent> ParseLines(string text)
    {
        var result = new List<ActivityEvent>();
        using var reader = new StringReader(text);
        string? line;
        while ((line = reader.ReadLine()) != null)
        {
            // A line this reader does not understand is skipped, never thrown.
            if (string.IsNullOrWhiteSpace(line)) continue;
            try
            {
                var parsed = JsonSerializer.Deserialize<ActivityEvent>(line);
                if (parsed != null && !string.IsNullOrEmpty(parsed.EventKind) && !string.IsNullOrEmpty(parsed.Tool))
                    result.Add(parsed);
            }
            catch (JsonException) { }
        }
        return result;
    }

}
