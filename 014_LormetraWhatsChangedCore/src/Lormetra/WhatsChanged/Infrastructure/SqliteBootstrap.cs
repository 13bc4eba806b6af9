namespace Lormetra.WhatsChanged.Infrastructure;

/// <summary>
/// Sets up the bundled native SQLite provider once per process, before the first connection.
/// </summary>
internal static class SqliteBootstrap
{
    private static int _initialized;

    public static void EnsureInitialized()
    {
        if (Interlocked.Exchange(ref _initialized, 1) == 0)
            SQLitePCL.Batteries_V2.Init();
    }
}
