using System;
using System.IO;
using System.Linq;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// Where the snapshot files live, how they are named, and the removal of the ones that are
    /// no longer needed.
    ///
    /// The file name of a snapshot carries the id of the Revit process, so a session can remove
    /// its own files without touching those of another session. Files from another Revit
    /// session are removed by age, count and size instead, so they cannot pile up forever either.
    /// The names and the retention rules are <see cref="SnapshotFileName"/> and
    /// <see cref="SnapshotRetention"/>, shared with the display flow's pictures; which files
    /// each flow removes is decided by its own prefix.
    /// </summary>
    internal sealed partial class SnapshotStore
    {
        private readonly SnapshotLimits _limits;
        private readonly int _processId;
        private readonly Func<DateTimeOffset> _now;
        private readonly McpLogger _log;
        private readonly SnapshotFileName _naming;

        public SnapshotStore(
            string directory, SnapshotLimits limits, int processId, Func<DateTimeOffset> now, McpLogger log,
            SnapshotFileName naming = null)
        {
            // The naming belongs to the store, not to each call, so a store only ever writes
            // and removes files with its own prefix.
            _naming = naming ?? SnapshotFileName.Snapshot;
            // The naming is set before the null checks, so a store that throws here was never
            // usable anyway.
            Directory = directory ?? throw new ArgumentNullException(nameof(directory));
            _limits = limits ?? throw new ArgumentNullException(nameof(limits));
            _processId = processId;
            _now = now ?? throw new ArgumentNullException(nameof(now));
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>The folder snapshots are written to under the user's profile.</summary>
        public static string DefaultDirectory
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Lormetra", "Mcp", "snapshots");
            }
        }

        /// <summary>The folder the snapshots are written to.</summary>
        public string Directory { get; }

        /// <summary>
        /// Deletes the snapshot files that fall outside the store's limits and returns how many
        /// were deleted.
        /// </summary>
        /// <param name="reserveSlots">
        /// Slots of the count limit kept free for files that will be created afterwards, so the
        /// folder holds no more than the advertised number once they exist.
        /// </param>
        public int CleanExpired(int reserveSlots = 0)
        {
            FileInfo[] files = ListFiles();
            System.Collections.Generic.IReadOnlyList<string> doomed = SnapshotRetention.SelectExpired(
                _naming,
                files.Select(f => new SnapshotFileInfo(
                    f.Name, new DateTimeOffset(f.LastWriteTimeUtc, TimeSpan.Zero), f.Length)),
                _now(), _limits.LeavingRoom(reserveSlots));

            int deleted = Delete(doomed);
            if (deleted > 0)
            {
                _log.Info("SnapshotCleanup", "Deleted {Count} old snapshot file(s) from {Folder}",
                    deleted, Directory);
            }

            return deleted;
        }

        /// <summary>
        /// Deletes the files this Revit process wrote and returns how many were deleted; other
        /// processes' files are untouched here and handled by <see cref="CleanExpired"/>.
        /// </summary>
        public int DeleteOwn()
        {
            // Files whose name does not parse, or whose id is another process, are not touched
            // here, whatever their age.
            string[] own = ListFiles()
                .Where(f => _naming.TryGetProcessId(f.Name, out int id) && id == _processId)
                .Select(f => f.Name)
                .ToArray();

            int deleted = Delete(own);
            if (deleted > 0)
            {
                _log.Info("SnapshotCleanup", "Deleted {Count} snapshot file(s) of this Revit session from {Folder}",
                    deleted, Directory);
            }

            return deleted;
        }

        /// <summary>
        /// A path in the snapshot folder, built from the clock, whose base name no picture on the
        /// disk uses yet, without the extension.
        /// </summary>
        public string NewBasePath()
        {
            // Created first so the listing below and the later write both find the folder.
            System.IO.Directory.CreateDirectory(Directory);

            // A picture counts against the candidate both under the candidate's own name and
            // with the suffix Revit's image export appends to it, so both are checked at once.
            string[] existing = ListFiles().Select(f => f.Name).ToArray();
            DateTimeOffset now = _now();
            // The clock is read once, so every candidate shares a timestamp and only the number
            // grows until a free base name is found; the loop ends because the existing names are
            // finite.
            for (int number = 1; ; number++)
            {
                string baseName = _naming.BuildBase(_processId, now, number);
                // A bare picture and one carrying Revit's " - " suffix both block a base name, so
                // an export cannot land on a name an earlier picture used.
                if (!existing.Any(n => _naming.IsExportOf(n, baseName)))
                {
                    return Path.Combine(Directory, baseName);
                }
            }
        }

        private bool IsOwnFile(FileInfo file)
        {
            return _naming.IsOwnFile(file.Name);
        }
    }
}
