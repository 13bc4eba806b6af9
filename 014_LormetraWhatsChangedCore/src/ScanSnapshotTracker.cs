namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// Remembers which saved database a deferred current-model snapshot belongs to. A scan may only reuse the task when
/// both the model identity and the captured content stamp still match; otherwise it captures fresh model state.
/// </summary>
public sealed class ScanSnapshotTracker
{
    private readonly object _lock = new();
    private Entry? _entry;

    /// <summary>
    /// Overwrites any earlier pending entry; only the most recently remembered snapshot task can be
    /// claimed.
    /// </summary>
    public void Remember(string hostKey, string databasePath, long changeStamp, Task<string> snapshotId)
    {
        lock (_lock)
            _entry = new Entry(hostKey, databasePath, changeStamp, snapshotId);
    }

    public ScanSnapshotClaim? TryClaim(string hostKey, string databasePath, long currentStamp)
    {
        lock (_lock)
        {
            // Any mismatch in host key, database path or change stamp yields null, and the stored
            // entry is left in place for a later matching claim.
            if (_entry is not { } entry || !Matches(entry, hostKey, databasePath, currentStamp))
                return null;

            // Clearing before returning makes the claim single-use: a second caller with the same
            // key and stamp gets null and must capture fresh state.
            _entry = null;
            return new ScanSnapshotClaim(entry.DatabasePath, entry.SnapshotId);
        }
    }

    /// <summary>
    /// Read-only check; unlike TryClaim it never consumes the entry.
    /// </summary>
    public bool IsFresh(string hostKey, string databasePath, long currentStamp)
    {
        lock (_lock)
            return Matches(_entry, hostKey, databasePath, currentStamp);
    }

    /// <summary>
    /// Host keys compare ordinally, while database paths ignore case, so the same file written in a
    /// different letter case still matches.
    /// </summary>
    private static bool Matches(Entry? entry, string hostKey, string databasePath, long currentStamp)
        => entry is not null
           && entry.ChangeStamp == currentStamp
           && string.Equals(entry.HostKey, hostKey, StringComparison.Ordinal)
           && string.Equals(entry.DatabasePath, databasePath, StringComparison.OrdinalIgnoreCase);

    public void Clear()
    {
        lock (_lock)
            _entry = null;
    }

    private sealed record Entry(
        string HostKey,
        string DatabasePath,
        long ChangeStamp,
        Task<string> SnapshotId);
}

/// <summary>Single consumer claim for a matching pending snapshot task.</summary>
public sealed record ScanSnapshotClaim(string DatabasePath, Task<string> SnapshotId);
