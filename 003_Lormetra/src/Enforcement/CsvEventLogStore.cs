/*
 * Appends log events as rows of a CSV file and reads the newest rows back. Append escapes each
 * field of an EventLogEntry, then writes the row under a lock, retrying up to three times, and
 * adds the header when the file is empty. ReadRecent reads the whole file with a quote-aware
 * parser, drops the header, keeps the last rows and maps each one back to an entry. EscapeFormula
 * and UnescapeFormula work as a pair: the apostrophe added to formula-like values on write is
 * removed on read, so values come back unchanged. The file path is fetched from the configuration
 * on every call, and an empty path makes both operations do nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AccessPolicy;
using App.Updates;
using Lormetra.ModelGuard.Core.Logging;
using Localization;

namespace Enforcement;

public sealed class CsvEventLogStore : IEventLog
{
    /// <summary>
    /// Column order must match the field order in Append and the indices in Map; changing one means
    /// changing all three.
    /// </summary>
    private static readonly string Header = "Timestamp,UserName,MachineName,PolicyId,PolicyMode,Result,Justification,Details";
    /// <summary>
    /// UTF-8 without a byte-order mark, used both to write rows and as the reader's default
    /// encoding.
    /// </summary>
    private static readonly Encoding Utf8NoBom = new UTF8Encoding(false);
    private readonly ConfigurationService _configuration;
    private readonly IFileStorageService _directoryService;
    /// <summary>
    /// Serializes Append calls on this instance only; other readers and writers can still open the
    /// file because every stream here uses FileShare.ReadWrite.
    /// </summary>
    private readonly object _sync;

    public CsvEventLogStore(
        ConfigurationService configuration,
        IFileStorageService directoryService)
    {
        _configuration = configuration;
        _directoryService = directoryService;
        _sync = new object();
    }

    public void Append(EventLogEntry entry)
    {
        var path = _configuration.GetLogFilePath();
        // With no configured path, logging is off and the entry is dropped silently.
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        // The timestamp uses the round-trip "O" format, so Map can parse it back with
        // RoundtripKind and keep its kind.
        var row = string.Join(
            ",",
            Escape(entry.TimestampUtc.ToString("O", CultureInfo.InvariantCulture)),
            Escape(entry.UserName),
            Escape(entry.MachineName),
            Escape(entry.PolicyId),
            Escape(entry.PolicyMode),
            Escape(entry.Result),
            Escape(entry.Justification),
            Escape(entry.Details));

        lock (_sync)
        {
            // Three tries in all: the first two failures wait 100 ms and retry, and the third is
            // reported and the entry dropped, so file errors in this loop are not rethrown.
            for (var attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    var directory = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(directory))
                    {
                        // Runs on every attempt before the file is opened, so a missing folder
                        // does not make the open fail.
                        _directoryService.EnsureDirectory(directory);
                    }

                    // OpenOrCreate keeps existing content and starts at position 0, so the branch
                    // below either writes the header into an empty file or moves to the end to
                    // append.
                    using (var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                    {
                        if (stream.Length == 0)
                        {
                            var headerBytes = Utf8NoBom.GetBytes(Header + Environment.NewLine);
                            stream.Write(headerBytes, 0, headerBytes.Length);
                        }
                        else
                        {
                            stream.Seek(0, SeekOrigin.End);
                        }

                        var bytes = Utf8NoBom.GetBytes(row + Environment.NewLine);
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Flush();
                        return;
                    }
                }
                catch (Exception) when (attempt < 2)
                {
                    // The filter attempt < 2 sends the first two failures here; the third falls
                    // through to the reporting handler below.
                    Thread.Sleep(100);
                }
                catch (Exception ex)
                {
                    ErrorReporter.Report(ex, path, StringTable.LookupString1032(), 72, StringTable.LookupString1033());
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Returns up to maxRows of the newest entries, oldest first.
    /// </summary>
    public IReadOnlyList<EventLogEntry> ReadRecent(int maxRows = 500)
    {
        var path = _configuration.GetLogFilePath();
        // A missing file counts as an empty log, not as an error.
        if (string.IsNullOrWhiteSpace(path) || !_directoryService.FileExists(path))
        {
            return Array.Empty<EventLogEntry>();
        }

        try
        {
            List<List<string>> rows;
            // FileShare.ReadWrite lets this read run while Append holds the file open; a
            // byte-order mark, if present, is still detected.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream, Utf8NoBom, detectEncodingFromByteOrderMarks: true))
            {
                rows = ParseCsvRows(reader).ToList();
            }

            // A single row or none means that at most the header is present.
            if (rows.Count <= 1)
            {
                return Array.Empty<EventLogEntry>();
            }

            // Skip drops the header, Reverse plus Take picks the last maxRows raw rows, and the
            // final Reverse restores file order. Rows that Map rejects are removed after Take, so
            // fewer may come back: 600 data rows with maxRows 500 and 3 short rows among the last
            // 500 give 497 entries.
            return rows
                .Skip(1)
                .Reverse()
                .Take(maxRows)
                .Select(Map)
                .Where(x => x is not null)!
                .Cast<EventLogEntry>()
                .Reverse()
                .ToList();
        }
        catch (Exception ex)
        {
            // Any read or parse failure is reported and yields an empty list instead of an
            // exception.
            ErrorReporter.Report(ex, path, StringTable.LookupString1034(), 112, StringTable.LookupString1033());
            return Array.Empty<EventLogEntry>();
        }
    }

    /// <summary>
    /// Rows with fewer than eight fields yield null, which ReadRecent filters out; any fields after
    /// the eighth are ignored.
    /// </summary>
    private static EventLogEntry? Map(List<string> values)
    {
        if (values.Count < 8)
        {
            return null;
        }

        // An unparsable timestamp is replaced by the current UTC time, so the row is kept rather
        // than dropped.
        if (!DateTime.TryParse(values[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsedTimestamp))
        {
            parsedTimestamp = DateTime.UtcNow;
        }

        return new EventLogEntry
        {
            TimestampUtc = parsedTimestamp,
            UserName = UnescapeFormula(values[1]),
            MachineName = UnescapeFormula(values[2]),
            PolicyId = UnescapeFormula(values[3]),
            PolicyMode = UnescapeFormula(values[4]),
            Result = UnescapeFormula(values[5]),
            Justification = UnescapeFormula(values[6]),
            Details = UnescapeFormula(values[7])
        };
    }

    /// <summary>
    /// Reads one character at a time: commas split fields, a double quote turns quoted mode on, a
    /// doubled quote inside quotes gives one literal quote, and a newline ends a row only outside
    /// quotes. For example a,"b""c" yields the fields a and b"c.
    /// </summary>
    private static IEnumerable<List<string>> ParseCsvRows(TextReader reader)
    {
        var current = new List<string>();
        var sb = new StringBuilder();
        var inQuotes = false;
        // Set once the current line has any content, so a blank line is skipped instead of
        // producing a row with one empty field.
        var hasRow = false;

        int value;
        while ((value = reader.Read()) != -1)
        {
            var c = (char)value;

            if (inQuotes)
            {
                if (c == '"')
                {
                    if (reader.Peek() == '"')
                    {
                        reader.Read();
                        sb.Append('"');
                        continue;
                    }

                    inQuotes = false;
                    continue;
                }

                sb.Append(c);
                continue;
            }

            switch (c)
            {
                // The quote itself is not stored, and text already in the field is kept, so x"y"
                // reads as xy.
                case '"':
                    inQuotes = true;
                    hasRow = true;
                    break;
                case ',':
                    current.Add(sb.ToString());
                    sb.Clear();
                    hasRow = true;
                    break;
                case '\n':
                    if (!hasRow)
                    {
                        current = new List<string>();
                        sb.Clear();
                        hasRow = false;
                        continue;
                    }

                    current.Add(sb.ToString());
                    yield return current;
                    current = new List<string>();
                    sb.Clear();
                    hasRow = false;
                    break;
                // Outside quotes a CR is dropped so that CRLF line endings parse; inside quotes it
                // stays as data.
                case '\r':
                    break;
                default:
                    sb.Append(c);
                    hasRow = true;
                    break;
            }
        }

        // Emits the last row when the file does not end with a newline.
        if (hasRow)
        {
            current.Add(sb.ToString());
            yield return current;
        }
    }

    /// <summary>
    /// Formula escaping runs first, so the added apostrophe ends up inside any quotes: =1,2 becomes
    /// '=1,2 and then "'=1,2".
    /// </summary>
    private static string Escape(string value)
    {
        value = EscapeFormula(value);
        if (value.Contains(",") || value.Contains("\"") || value.Contains("\n") || value.Contains("\r"))
        {
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        return value;
    }

    private static bool StartsLikeFormula(string value)
    {
        // Recurses past leading apostrophes: ''=x counts as formula-like because removing one
        // apostrophe at a time reaches =x. An empty string does not count.
        return value.Length > 0 && (value[0] is '\t' or '\r' or '+' or '-' or '=' or '@' || (value[0] == '\'' && StartsLikeFormula(value.Substring(1))));
    }

    private static string EscapeFormula(string value)
    {
        if (!StartsLikeFormula(value))
        {
            return value;
        }

        // Exactly one apostrophe is added, even when some are already present, which is what lets
        // UnescapeFormula remove exactly one.
        return "'" + value;
    }

    private static string UnescapeFormula(string value)
    {
        // Removes exactly one apostrophe added by EscapeFormula, so "''=x" reads back as "'=x",
        // as it was written.
        if (value.Length > 1 && value[0] == '\'' && StartsLikeFormula(value.Substring(1)))
        {
            // A lone apostrophe before ordinary text, as in 'abc, is kept, because EscapeFormula
            // never adds one there.
            return value.Substring(1);
        }

        return value;
    }

}
