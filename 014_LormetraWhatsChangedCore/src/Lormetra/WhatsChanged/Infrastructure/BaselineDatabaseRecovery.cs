/*
 * Recognises SQLite's corruption and not-a-database result codes and moves a damaged database file
 * aside under a UTC-timestamped name, taking its -wal and -shm companion files with it.
 */
using System.Globalization;

namespace Lormetra.WhatsChanged.Infrastructure;

public static class BaselineDatabaseRecovery
{
    private const int SqliteCorrupt = 11;
    private const int SqliteNotADatabase = 26;

    public static bool IsCorruption(int sqliteErrorCode) =>
        sqliteErrorCode is SqliteCorrupt or SqliteNotADatabase;

    public static string? Quarantine(string databasePath, DateTime utcNow)
    {
        if (!File.Exists(databasePath)) return null;
        string directory = Path.GetDirectoryName(databasePath) ?? string.Empty;
        string stem = Path.GetFileNameWithoutExtension(databasePath);
        string extension = Path.GetExtension(databasePath);
        // Invariant culture keeps the digits the same in every locale; for example, data.db
        // becomes data.corrupt-<stamp>.db in the same directory.
        string stamp = utcNow.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
        string destination = Path.Combine(directory, $"{stem}.corrupt-{stamp}{extension}");
        File.Move(databasePath, destination);
        MoveSidecar(databasePath + "-wal", destination + "-wal");
        MoveSidecar(databasePath + "-shm", destination + "-shm");
        return destination;
    }

    private static void MoveSidecar(string source, string destination)
    {
        // A missing companion file is skipped, and an existing target is left as it is, so this
        // move never overwrites anything.
        if (File.Exists(source) && !File.Exists(destination))
            File.Move(source, destination);
    }
}
