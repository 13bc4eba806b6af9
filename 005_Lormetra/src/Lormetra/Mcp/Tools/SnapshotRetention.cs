using System;
using System.Collections.Generic;
using System.Linq;

namespace Lormetra.Mcp.Tools
{
    /// <summary>
    /// One file in the snapshot folder, as far as retention is concerned: its name and the two
    /// things it is judged by.
    /// </summary>
    internal readonly record struct SnapshotFileInfo(string Name, DateTimeOffset Modified, long Size);

    /// <summary>
    /// The limits a snapshot folder is kept within: how many pictures, how old, how large.
    /// </summary>
    internal sealed record SnapshotLimits(int MaxCount, TimeSpan MaxAge, long MaxTotalBytes)
    {
        /// <summary>
        /// The limits a folder of snapshots is kept within by default: twenty pictures, one day,
        /// 200 MB.
        /// </summary>
        public static SnapshotLimits Default { get; } =
            new SnapshotLimits(20, TimeSpan.FromHours(24), 200L * 1024 * 1024);

        /// <summary>
        /// The same limits with the count reduced by the number of pictures that are about to
        /// be created, never below zero.
        /// </summary>
        public SnapshotLimits LeavingRoom(int slots)
        {
            // A limit of 20 with 3 slots reserved keeps 17 existing pictures; reserving more slots
            // than the limit gives 0, so every own file is removed.
            return this with { MaxCount = Math.Max(0, MaxCount - slots) };
        }
    }

    /// <summary>
    /// Which of the server's own snapshot files a folder scan should delete, as a pure function
    /// of the files, the time, and the limits: the part that is testable without touching a
    /// disk.
    /// </summary>
    internal static class SnapshotRetention
    {
        /// <summary>
        /// The files to delete, named as they appear in the folder.
        /// </summary>
        /// <remarks>
        /// A file belongs to this server only when its name is shaped like one
        /// <see cref="SnapshotFileName"/> wrote, which covers the export Revit adds its own
        /// suffix to; anything else is left alone. The newest files are kept within every bound
        /// at once, and the keeping stops at the first file that fails one of them, because
        /// every file after it is older.
        /// </remarks>
        public static IReadOnlyList<string> SelectExpired(
            SnapshotFileName naming,
            IEnumerable<SnapshotFileInfo> files,
            DateTimeOffset now,
            SnapshotLimits limits)
        {
            // Newest first, with the name descending as a tie-break, so files sharing a timestamp
            // are always judged in the same order.
            SnapshotFileInfo[] own = files
                .Where(f => naming.IsOwnFile(f.Name))
                .OrderByDescending(f => f.Modified)
                .ThenByDescending(f => f.Name, StringComparer.Ordinal)
                .ToArray();

            var doomed = new List<string>();
            long kept = 0;
            bool keeping = true;
            for (int i = 0; i < own.Length; i++)
            {
                SnapshotFileInfo file = own[i];
                if (keeping)
                {
                    // Once a file fails any bound, keeping stays false, so every file after it is
                    // deleted even if it would fit on its own. A single file larger than the byte
                    // limit therefore removes itself and everything older.
                    keeping = i < limits.MaxCount
                        && now - file.Modified <= limits.MaxAge
                        && kept + file.Size <= limits.MaxTotalBytes;
                }

                if (keeping)
                {
                    // Only kept files count toward the byte total, so deleted ones free no room
                    // for later files.
                    kept += file.Size;
                }
                else
                {
                    doomed.Add(file.Name);
                }
            }

            return doomed;
        }
    }
}
