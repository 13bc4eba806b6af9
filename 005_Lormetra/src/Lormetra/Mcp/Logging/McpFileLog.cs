/*
 * Appends formatted log lines to one file per calendar day, named from a stem plus the date as
 * yyyyMMdd. ForPlugin and ForAdapter fix the source label, the stem and a regex matching this
 * writer's own file names. Write builds the text and its bytes outside the lock. It then creates
 * the directory, appends the line and records the date under the lock. Its return value tells the
 * caller that the date moved on, so expiry pruning can run outside the lock.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Lormetra.Mcp.Logging
{
    /// <summary>
    /// One writer's daily log files.
    ///
    /// Lines are appended through a short-lived handle with shared
    /// read/write/delete access and UTF-8 without a byte-order mark.
    /// </summary>
    internal sealed partial class McpFileLog
    {
        public const int RetentionDays = 7;

        private readonly string _directory;
        private readonly string _source;
        /// <summary>
        /// The prefix of each file name. For example, pluginId "p" and process id 42 give "p-42",
        /// so files are named "p-42-yyyyMMdd.log".
        /// </summary>
        private readonly string _fileStem;
        private readonly Func<DateTimeOffset> _now;
        /// <summary>
        /// Matches file names of this source and captures their eight-digit date. The plugin
        /// pattern accepts any process id, so files from other processes of the same plugin match
        /// too.
        /// </summary>
        private readonly Regex _ownFile;
        private readonly Encoding _utf8 = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
        private readonly object _lock = new object();
        /// <summary>
        /// Date of the previous write. It is null until the first write, so the first write never
        /// reports a day change.
        /// </summary>
        private DateTime? _lastDate;

        private McpFileLog(string directory, string source, string fileStem, Regex ownFile, Func<DateTimeOffset> now)
        {
            _directory = directory;
            _source = source;
            _fileStem = fileStem;
            _ownFile = ownFile;
            _now = now;
        }

        public static McpFileLog ForPlugin(string directory, string pluginId, int processId, Func<DateTimeOffset> now)
        {
            string stem = pluginId + "-" + processId.ToString(CultureInfo.InvariantCulture);
            // Regex.Escape keeps characters such as '.' in the plugin id literal within the
            // pattern.
            return new McpFileLog(
                directory,
                pluginId,
                stem,
                new Regex("^" + Regex.Escape(pluginId) + "-\\d+-(\\d{8})\\.log$", RegexOptions.CultureInvariant),
                now);
        }

        public static McpFileLog ForAdapter(string directory, Func<DateTimeOffset> now)
        {
            return new McpFileLog(
                directory,
                "adapter",
                "adapter",
                new Regex("^adapter-(\\d{8})\\.log$", RegexOptions.CultureInvariant),
                now);
        }

        public static string DefaultDirectory
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Lormetra",
                    "Mcp",
                    "logs");
            }
        }

        /// <summary>The pruning decision is made inside the lock; the deletion is the caller's to schedule.</summary>
        public bool Write(McpLogLevel level, string eventName, string text, Exception exception)
        {
            // The clock is read once so the timestamp text and the file's date agree, even around
            // midnight.
            DateTimeOffset now = _now();
            var line = new StringBuilder()
                .Append(now.ToString("yyyy-MM-dd HH:mm:ss.fff zzz", CultureInfo.InvariantCulture))
                .Append(" [").Append(LevelCode(level)).Append("] ")
                .Append(_source).Append(' ')
                .Append(eventName).Append(": ")
                .Append(OneLine(text));

            if (exception != null)
            {
                line.Append(" | ").Append(Describe(exception));
            }

            line.Append(Environment.NewLine);
            byte[] bytes = _utf8.GetBytes(line.ToString());

            lock (_lock)
            {
                // Called on every write, so a directory removed while running is recreated on the
                // next line.
                Directory.CreateDirectory(_directory);
                // now.Date is the date in the timestamp's own offset, so each line lands in the
                // file for the day its timestamp shows.
                string path = Path.Combine(_directory, FileName(now.Date));
                // The file is opened per line with ReadWrite and Delete sharing, so other handles
                // can read, append to or delete it between and during writes.
                using (var stream = new FileStream(
                           path,
                           FileMode.Append,
                           FileAccess.Write,
                           FileShare.ReadWrite | FileShare.Delete))
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                // Example: a write late on day D followed by one early on day D+1 returns true
                // once. Further writes on D+1 return false.
                bool advanced = _lastDate.HasValue && _lastDate.Value != now.Date;
                _lastDate = now.Date;
                return advanced;
            }
        }

        private string FileName(DateTime date)
        {
            return _fileStem + "-" + date.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log";
        }

        private static string LevelCode(McpLogLevel level)
        {
            switch (level)
            {
                case McpLogLevel.Debug: return "DBG";
                case McpLogLevel.Information: return "INF";
                case McpLogLevel.Warning: return "WRN";
                // Error and any other value fall through to "ERR".
                default: return "ERR";
            }
        }

        private static string Describe(Exception exception)
        {
            var text = new StringBuilder();
            // Walks the InnerException chain outermost first. This gives text such as
            // "System.InvalidOperationException: outer ---> System.IO.IOException: inner".
            Exception current = exception;
            while (current != null)
            {
                if (text.Length > 0)
                {
                    text.Append(" ---> ");
                }

                text.Append(current.GetType().FullName).Append(": ").Append(OneLine(current.Message));
                current = current.InnerException;
            }

            return text.ToString();
        }

        private static string OneLine(string text)
        {
            // Keeps each entry on one physical line. "\r\n" becomes two spaces.
            return text.Replace("\r", " ").Replace("\n", " ");
        }
    }
}
