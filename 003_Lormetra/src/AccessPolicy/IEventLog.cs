using System.Collections.Generic;
using Lormetra.ModelGuard.Core.Logging;

namespace AccessPolicy;

/// <summary>
/// Stores and reads policy event-log entries.
/// </summary>
public interface IEventLog
{
    /// <summary>
    /// Appends an entry to the log.
    /// </summary>
    /// <param name="entry">Entry to append.</param>
    void Append(EventLogEntry entry);

    /// <summary>
    /// Reads the most recent entries.
    /// </summary>
    /// <param name="maxCount">Maximum number of entries to read.</param>
    /// <returns>The most recent entries.</returns>
    IReadOnlyList<EventLogEntry> ReadRecent(int maxCount = 500);
}
