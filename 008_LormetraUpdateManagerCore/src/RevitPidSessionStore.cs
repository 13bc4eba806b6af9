using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lormetra.Updater;

namespace Lormetra.UpdateManager.Core
{
    internal sealed class RevitPidEntry
    {
        [JsonPropertyName("pid")]
        public int Pid { get; init; }

        [JsonPropertyName("processStartUtcTicks")]
        public long ProcessStartUtcTicks { get; init; }

        [JsonPropertyName("checkedUtc")]
        public DateTime CheckedUtc { get; init; }
    }

    internal sealed class RevitPidCacheDocument
    {
        [JsonPropertyName("entries")]
        public List<RevitPidEntry> Entries { get; init; } = new List<RevitPidEntry>();
    }

    /// <summary>
    /// Remembers {Revit pid, process-start UTC ticks} pairs that have already been deep-checked, so a
    /// second+ install session against the same still-running Revit instance (whose pid and start time
    /// are unchanged) can trust the earlier check instead of reloading the new plugin DLL into that same
    /// runtime. PID + start time together survive PID reuse, unlike a pid-only cache.
    /// </summary>
    public sealed class RevitPidSessionStore
    {
        private readonly string _filePath;
        private readonly Func<int, long?> _readProcessStartTicks;
        private readonly Func<DateTime> _utcNow;
        /// <summary>
        /// Entries older than three days are pruned, so a Revit session that runs longer than that
        /// is deep-checked again.
        /// </summary>
        private static readonly TimeSpan Retention = TimeSpan.FromDays(3);

        public RevitPidSessionStore() : this(DefaultFilePath(), TryGetProcessStartUtcTicks, () => DateTime.UtcNow)
        {
        }

        internal RevitPidSessionStore(string filePath) : this(filePath, TryGetProcessStartUtcTicks, () => DateTime.UtcNow)
        {
        }

        internal RevitPidSessionStore(string filePath, Func<int, long?> readProcessStartTicks, Func<DateTime> utcNow)
        {
            _filePath = filePath;
            _readProcessStartTicks = readProcessStartTicks;
            _utcNow = utcNow;
        }

        public bool HasAlreadyChecked(int revitPid)
        {
            if (revitPid <= 0)
            {
                return false;
            }

            // An unreadable start time means the pid cannot be trusted, so it is treated as not
            // yet checked.
            var currentStart = _readProcessStartTicks(revitPid);
            if (currentStart == null)
            {
                return false;
            }

            var doc = Load();
            foreach (var entry in doc.Entries)
            {
                // Both the pid and the start ticks must match, so a recycled pid with a different
                // start time never counts as checked.
                if (entry.Pid == revitPid && entry.ProcessStartUtcTicks == currentStart.Value)
                {
                    return true;
                }
            }

            return false;
        }

        public void MarkChecked(int revitPid)
        {
            if (revitPid <= 0)
            {
                return;
            }

            var startTicks = _readProcessStartTicks(revitPid);
            if (startTicks == null)
            {
                return;
            }

            var now = _utcNow();
            var doc = Load();
            // Each mark also drops the old entry for this pid, expired entries and entries whose
            // process has exited or been replaced, so the file stays small. This queries every
            // stored pid.
            doc.Entries.RemoveAll(e => e.Pid == revitPid ||
                                       now - e.CheckedUtc > Retention ||
                                       _readProcessStartTicks(e.Pid) != e.ProcessStartUtcTicks);
            doc.Entries.Add(new RevitPidEntry { Pid = revitPid, ProcessStartUtcTicks = startTicks.Value, CheckedUtc = now });
            Save(doc);
        }

        private RevitPidCacheDocument Load()
        {
            try
            {
                if (!File.Exists(_filePath))
                {
                    return new RevitPidCacheDocument();
                }

                var json = File.ReadAllText(_filePath, Encoding.UTF8);
                // A corrupt or empty file reads as an empty cache, which only costs extra
                // re-checks.
                return JsonSerializer.Deserialize<RevitPidCacheDocument>(json) ?? new RevitPidCacheDocument();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException || ex is JsonException)
            {
                return new RevitPidCacheDocument();
            }
        }

        private void Save(RevitPidCacheDocument doc)
        {
            // A failed write just means a future session misses one cache hit and simply re-checks —
            // the fail-safe direction.
            try
            {
                var dir = Path.GetDirectoryName(_filePath);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                var json = JsonSerializer.Serialize(doc, new JsonSerializerOptions { WriteIndented = true });
                // Writing to a uniquely named temporary file and then replacing keeps readers from
                // ever seeing half-written JSON. Concurrent writers can still lose each other's
                // entries.
                var temp = _filePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
                File.WriteAllText(temp, json, new UTF8Encoding(false));
                if (File.Exists(_filePath))
                {
                    File.Replace(temp, _filePath, null);
                }
                else
                {
                    File.Move(temp, _filePath);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
            {
            }
        }

        /// <summary>
        /// Null when the process no longer exists / can't be opened / its start time can't be
        /// read. Callers MUST treat "can't read start time" as "can't trust this pid" — never as
        /// "matches anything" — so a recycled, cleared, or never-started pid can't satisfy a reuse check.
        /// </summary>
        private static long? TryGetProcessStartUtcTicks(int pid)
        {
            try
            {
                using (var process = Process.GetProcessById(pid))
                {
                    // Converted to UTC so the ticks compare equally across time-zone and
                    // daylight-saving changes.
                    return process.StartTime.ToUniversalTime().Ticks;
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException ||
                                       ex is System.ComponentModel.Win32Exception || ex is NotSupportedException)
            {
                return null;
            }
        }

        private static string DefaultFilePath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Lormetra",
                "Updater",
                "checked-revit-pids.json");
        }
    }
}
