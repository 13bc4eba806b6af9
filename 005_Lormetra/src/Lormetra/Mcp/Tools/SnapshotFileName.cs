using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// The name a picture this server created on its own disk is given, written the one way
    /// every question about those files is answered.
    ///
    /// One prefix marks a file the server wrote, so retention only ever removes its own
    /// pictures and leaves an export picked by hand alone; the process id after it marks which
    /// Revit session made the file. The screenshot prefix keeps pictures parked for the user
    /// apart from agent snapshots, so retention for one never deletes files of the other.
    /// </summary>
    internal sealed class SnapshotFileName
    {
        /// <summary>The prefix of the picture file <c>snapshot_view</c> writes.</summary>
        public static SnapshotFileName Snapshot { get; } = new SnapshotFileName("lormetra-snapshot-");

        /// <summary>The prefix of the picture file written to park a view for the Revit user.</summary>
        public static SnapshotFileName Screenshot { get; } = new SnapshotFileName("lormetra-screenshot-");

        /// <summary>The extension every server picture gets.</summary>
        public const string Extension = ".png";

        private readonly Regex _own;

        private SnapshotFileName(string prefix)
        {
            Prefix = prefix;
            // The process id is digits only, followed by the time and the number the name was
            // built from; an optional " - " suffix, as Revit's image export appends, is accepted
            // before the extension.
            _own = new Regex(
                "^" + Regex.Escape(prefix) + "([0-9]{1,10})-[0-9]{8}-[0-9]{6}-[0-9]{1,9}( - [^\\\\/:*?\"<>|\\r\\n]+)?\\.png\\z",
                RegexOptions.CultureInvariant);
        }

        /// <summary>The prefix the file name starts with.</summary>
        public string Prefix { get; }

        /// <summary>The pattern a folder scan uses to find the pictures this server wrote.</summary>
        public string SearchPattern => Prefix + "*.png";

        /// <summary>The name of the picture file belonging to one snapshot, without the extension.</summary>
        public string BuildBase(int processId, DateTimeOffset time, int number)
        {
            // Process 4242 at 14:05:09 on 3 March 2025 with number 2 gives
            // "lormetra-snapshot-4242-20250303-140509-2". The fixed format keeps the name inside
            // the regex for any culture.
            return Prefix + processId.ToString(CultureInfo.InvariantCulture) + "-"
                + time.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + "-"
                + number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The file name a snapshot's picture is saved under.</summary>
        public string Build(int processId, DateTimeOffset time, int number)
        {
            return BuildBase(processId, time, number) + Extension;
        }

        /// <summary>
        /// True when the file was written by this server. The shape accepts the file Revit
        /// itself adds a suffix to, so the image exporter's own output is removed with the
        /// original; anything a person picked is left alone.
        /// </summary>
        public bool IsOwnFile(string name)
        {
            // A null name is reported as not owned instead of throwing.
            return name != null && _own.IsMatch(name);
        }

        /// <summary>Reads the Revit process id out of one of this server's own file names.</summary>
        public bool TryGetProcessId(string name, out int processId)
        {
            processId = 0;
            if (name == null)
            {
                return false;
            }

            Match parsed = _own.Match(name);
            // The group allows up to ten digits, which can exceed int; TryParse then fails and the
            // file is treated as having no process id.
            return parsed.Success
                && int.TryParse(parsed.Groups[1].Value, NumberStyles.None,
                    CultureInfo.InvariantCulture, out processId);
        }

        /// <summary>
        /// True when the file is the picture of one snapshot under its original name or carries
        /// the suffix Revit adds to such a name.
        /// </summary>
        public bool IsExportOf(string name, string baseName)
        {
            // The base name is compared with " - " appended, so base "...-1" does not claim the
            // file "...-12.png".
            return IsOwnFile(name) && (string.Equals(name, baseName + Extension, StringComparison.Ordinal)
                || name.StartsWith(baseName + " - ", StringComparison.Ordinal));
        }
    }
}
