/*
 * Appends one-line, timestamped entries to a per-day file for one source, either a plugin instance
 * or the adapter, and deletes that source's files once they fall outside the retention window. The
 * factory methods fix the file stem and a regex that recognises the source's file names and
 * captures their date. Write builds the line outside the lock, appends it to the file for the
 * clock's current date, and reports whether the date changed since the previous write. McpLogger
 * uses that report as its cue to call DeleteExpired.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Lormetra.Mcp.Logging;

/// <summary>
/// A per-day file log. Every write opens the file with shared access and
/// closes it again.
/// </summary>
internal sealed class McpFileLog
{
    /// <summary>Number of days of files kept, today included.</summary>
    public const int RetentionDays = 7;

    private readonly string _directory;
    private readonly string _source;
    private readonly string _fileStem;
    /// <summary>
    /// Read once per call, so a line's timestamp and the file it lands in always come from the same
    /// instant.
    /// </summary>
    private readonly Func<DateTimeOffset> _now;
    /// <summary>
    /// Group 1 captures the eight-digit yyyyMMdd date that DeleteExpired parses; names that do not
    /// match are never deleted.
    /// </summary>
    private readonly Regex _ownFile;
    private readonly UTF8Encoding _utf8 = new(false);
    private readonly object _lock = new();
    /// <summary>
    /// Null until the first write, so the first write after construction never reports a new day.
    /// It is read and set only under _lock.
    /// </summary>
    private DateTime? _lastDate;

    private McpFileLog(string directory, string source, string fileStem, Regex ownFile,
        Func<DateTimeOffset> now)
    {
        _directory = directory;
        _source = source;
        _fileStem = fileStem;
        _ownFile = ownFile;
        _now = now;
    }

    public static McpFileLog ForPlugin(string directory, string pluginId, int processId,
        Func<DateTimeOffset> now)
    {
        var stem = pluginId + "-" + processId.ToString(CultureInfo.InvariantCulture);
        // The process id is matched as any digits, so retention for a plugin covers files from
        // every process of that plugin, not only this one; Regex.Escape keeps regex characters in
        // the id literal.
        var pattern = "^" + Regex.Escape(pluginId) + "-\\d+-(\\d{8})\\.log$";
        return new McpFileLog(directory, pluginId, stem, new Regex(pattern, RegexOptions.CultureInvariant), now);
    }

    public static McpFileLog ForAdapter(string directory, Func<DateTimeOffset> now)
    {
        // The adapter's files carry no process id.
        return new McpFileLog(directory, "adapter", "adapter",
            new Regex(@"^adapter-(\d{8})\.log$", RegexOptions.CultureInvariant), now);
    }

    public static string DefaultDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Lormetra", "Mcp", "logs");

    /// <summary>True on the first write of a new day.</summary>
    public bool Write(McpLogLevel level, string eventName, string text, Exception? exception)
    {
        var now = _now();
        var line = new StringBuilder()
            .Append(now.ToString("yyyy-MM-dd HH:mm:ss.fff zzz", CultureInfo.InvariantCulture))
            .Append(" [").Append(LevelCode(level)).Append("] ")
            .Append(_source).Append(' ').Append(eventName).Append(": ").Append(OneLine(text));
        if (exception is not null)
        {
            line.Append(" | ").Append(Describe(exception));
        }
        line.Append(Environment.NewLine);
        var bytes = _utf8.GetBytes(line.ToString());

        lock (_lock)
        {
            // Called on every write, so a log directory removed while running is recreated instead
            // of making the write fail.
            Directory.CreateDirectory(_directory);
            // Append mode preserves bytes another process wrote between two of
            // our writes: there is no read and rewrite window to lose them in.
            using (var stream = new FileStream(Path.Combine(_directory, FileName(now.Date)),
                       FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            // True only when the calendar date differs from the previous write's, e.g. a write
            // just after midnight that follows one just before it.
            var rolled = _lastDate.HasValue && _lastDate.Value != now.Date;
            _lastDate = now.Date;
            return rolled;
        }
    }

    /// <summary>
    /// Deletes this source's files older than the retention window, judged by
    /// the date in the file name.
    /// </summary>
    public void DeleteExpired()
    {
        if (!Directory.Exists(_directory))
        {
            return;
        }
        // With RetentionDays 7, keepFrom is six days before today, so files dated today and the
        // six days before stay and earlier ones go.
        var keepFrom = _now().Date.AddDays(-(RetentionDays - 1));
        var failures = new List<Exception>();
        // The wildcard only narrows the listing and _ownFile decides; e.g. a plugin id starting
        // with "adapter-" matches the adapter's wildcard but not its regex.
        foreach (var path in Directory.GetFiles(_directory, _source + "-*.log"))
        {
            var match = _ownFile.Match(Path.GetFileName(path));
            // Skips names that fail the regex, carry an impossible date such as month 13, or fall
            // inside the window.
            if (!match.Success
                || !DateTime.TryParseExact(match.Groups[1].Value, "yyyyMMdd",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                || date >= keepFrom)
            {
                continue;
            }
            try
            {
                File.Delete(path);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                failures.Add(exception);
            }
        }
        // Every expired file is attempted before this throws; one IOException reports the count
        // and wraps the first failure.
        if (failures.Count > 0)
        {
            throw new IOException(
                $"Could not delete {failures.Count} old MCP log file(s): {failures[0].Message}",
                failures[0]);
        }
    }

    private string FileName(DateTime date) => _fileStem + "-"
        + date.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log";

    private static string LevelCode(McpLogLevel level) => level switch
    {
        McpLogLevel.Debug => "DBG",
        McpLogLevel.Information => "INF",
        McpLogLevel.Warning => "WRN",
        _ => "ERR"
    };

    private static string Describe(Exception exception)
    {
        var builder = new StringBuilder();
        for (var current = exception; current is not null; current = current.InnerException)
        {
            if (builder.Length > 0)
            {
                builder.Append(" ---> ");
            }
            builder.Append(current.GetType().FullName).Append(": ").Append(OneLine(current.Message));
        }
        return builder.ToString();
    }

    /// <summary>
    /// Each CR and LF becomes a space, so "a\r\nb" becomes "a  b" and an entry never spans lines.
    /// </summary>
    private static string OneLine(string text) => text.Replace("\r", " ").Replace("\n", " ");
}
