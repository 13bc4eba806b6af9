using System;
using System.IO;
using Localization;

namespace AccessPolicy;

/// <summary>
/// Defines the folder and file names and builds the shared and local data paths.
/// </summary>
public static class CachePaths
{
    /// <summary>
    /// The installation folder name.
    /// </summary>
    public const string InstallFolderName = "Lormetra.ModelGuard";

    /// <summary>
    /// The required local subfolder name.
    /// </summary>
    public const string LocalSubfolder = "Local";

    /// <summary>
    /// The cache subfolder name (lowercase).
    /// </summary>
    public const string CacheSubfolder = "cache";

    /// <summary>
    /// The read-only configuration folder name.
    /// </summary>
    public const string ReadOnlyConfigFolderName = "01_Config_ReadOnly";

    /// <summary>
    /// The read-write runtime state folder name.
    /// </summary>
    public const string ReadWriteRuntimeFolderName = "02_Runtime_ReadWrite";

    /// <summary>
    /// The connection sentinel file name.
    /// </summary>
    public const string ConnectionFileName = "connection.json";

    /// <summary>
    /// The local client identifier file name.
    /// </summary>
    public const string ClientIdFileName = "client-id.txt";

    /// <summary>
    /// The cached settings file name.
    /// </summary>
    public const string CachedSettingsFileName = "Lormetra.ModelGuard.Settings.json";

    /// <summary>
    /// The settings file name.
    /// </summary>
    public const string SettingsFileName = "Lormetra.ModelGuard.Settings.json";

    /// <summary>
    /// The shared log file name.
    /// </summary>
    public const string LogFileName = "Lormetra.ModelGuard.Log.csv";

    /// <summary>
    /// The client state folder name.
    /// </summary>
    public const string ClientsFolderName = "Lormetra.ModelGuard.Clients";

    /// <summary>
    /// The UI preferences file name.
    /// </summary>
    public const string UiPreferencesFileName = "ui-preferences.json";

    /// <summary>
    /// Gets the shared data root under Common Application Data.
    /// </summary>
    /// <returns>The shared data root path.</returns>
    public static string SharedDataRoot()
    {
        // This machine-wide folder is shared by every user on the computer. If Windows cannot
        // resolve it, GetFolderPath returns an empty string and every shared path becomes relative
        // to the working directory.
        var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        // If any segment is rooted, Path.Combine discards everything before it, so these entries
        // must stay relative.
        return Path.Combine(commonAppData, StringTable.LookupString780(), StringTable.Text217(), StringTable.LookupString781(), StringTable.Text23());
    }

    /// <summary>
    /// Gets the shared data folder.
    /// </summary>
    /// <returns>The shared data folder path.</returns>
    public static string SharedDataFolder()
    {
        return Path.Combine(SharedDataRoot(), StringTable.LookupString782());
    }

    /// <summary>
    /// Gets the subfolder of the shared data folder.
    /// </summary>
    /// <returns>The shared data subfolder path.</returns>
    public static string SharedDataSubfolder()
    {
        return Path.Combine(SharedDataFolder(), StringTable.LookupString783());
    }

    /// <summary>
    /// Gets the per-user data root under Local Application Data.
    /// </summary>
    /// <returns>The per-user data root path.</returns>
    public static string LocalDataRoot()
    {
        // This per-user, non-roaming folder gives each Windows account its own tree.
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        return Path.Combine(localAppData, StringTable.Text7(), StringTable.Text135());
    }

    /// <summary>
    /// Gets the per-user data folder.
    /// </summary>
    /// <returns>The per-user data folder path.</returns>
    public static string LocalDataFolder()
    {
        return Path.Combine(LocalDataRoot(), StringTable.LookupString784());
    }

    /// <summary>
    /// Gets the per-user runtime folder.
    /// </summary>
    /// <returns>The per-user runtime folder path.</returns>
    public static string LocalRuntimeFolder()
    {
        return Path.Combine(LocalDataRoot(), StringTable.LookupString785());
    }

    /// <summary>
    /// Gets the subfolder of the per-user runtime folder.
    /// </summary>
    /// <returns>The per-user runtime subfolder path.</returns>
    public static string LocalRuntimeSubfolder()
    {
        return Path.Combine(LocalRuntimeFolder(), StringTable.LookupString786());
    }

    /// <summary>
    /// Gets the per-user configuration folder.
    /// </summary>
    /// <returns>The per-user configuration folder path.</returns>
    public static string LocalConfigFolder()
    {
        return Path.Combine(LocalDataRoot(), StringTable.LookupString787());
    }

    /// <summary>
    /// Gets the shared cache folder.
    /// </summary>
    /// <returns>The shared cache folder path.</returns>
    public static string SharedCacheFolder()
    {
        // Uses the same two entries as LocalRuntimeFolder and LocalRuntimeSubfolder, so the shared
        // cache mirrors the per-user runtime layout. Changing either entry moves both trees.
        return Path.Combine(SharedDataFolder(), StringTable.LookupString785(), StringTable.LookupString786());
    }

    /// <summary>
    /// Gets the shared runtime folder.
    /// </summary>
    /// <returns>The shared runtime folder path.</returns>
    public static string SharedRuntimeFolder()
    {
        // Same entry as LocalDataFolder, but placed under the shared folder instead of the
        // per-user root.
        return Path.Combine(SharedDataFolder(), StringTable.LookupString784());
    }

    /// <summary>
    /// Gets the shared support folder.
    /// </summary>
    /// <returns>The shared support folder path.</returns>
    public static string SharedSupportFolder()
    {
        return Path.Combine(SharedDataFolder(), StringTable.LookupString788());
    }

    /// <summary>
    /// Gets the shared auxiliary folder.
    /// </summary>
    /// <returns>The shared auxiliary folder path.</returns>
    public static string SharedAuxFolder()
    {
        // Same entry as LocalConfigFolder, so renaming it affects both trees.
        return Path.Combine(SharedDataFolder(), StringTable.LookupString787());
    }

    /// <summary>
    /// Gets the alternative folder under the shared data root.
    /// </summary>
    /// <returns>The alternative shared folder path.</returns>
    public static string SharedRootAltFolder()
    {
        // This folder sits beside the shared data folder under the root, not inside it.
        return Path.Combine(SharedDataRoot(), StringTable.LookupString789());
    }

    /// <summary>
    /// Combines the given root with the root entry name.
    /// </summary>
    /// <param name="folder">The base folder.</param>
    /// <returns>The combined path.</returns>
    public static string CombineRootIn(string folder)
    {
        return Path.Combine(folder, StringTable.LookupString790());
    }

    /// <summary>
    /// Combines the given root with the folder entry name.
    /// </summary>
    /// <param name="folder">The base folder.</param>
    /// <returns>The combined path.</returns>
    public static string CombineFolderIn(string folder)
    {
        return Path.Combine(folder, StringTable.LookupString791());
    }

    /// <summary>
    /// Combines the given root with the subfolder entry below the root entry.
    /// </summary>
    /// <param name="folder">The base folder.</param>
    /// <returns>The combined path.</returns>
    public static string CombineSubfolderIn(string folder)
    {
        // Builds on CombineRootIn and reuses the subfolder entry that LocalRuntimeSubfolder and
        // SharedCacheFolder also use.
        return Path.Combine(CombineRootIn(folder), StringTable.LookupString786());
    }

    /// <summary>
    /// Combines the given root with the data entry below the folder entry.
    /// </summary>
    /// <param name="folder">The base folder.</param>
    /// <returns>The combined path.</returns>
    public static string CombineDataIn(string folder)
    {
        // The data and cache entries both sit below the folder entry, never directly under the
        // given folder.
        return Path.Combine(CombineFolderIn(folder), StringTable.LookupString792());
    }

    /// <summary>
    /// Combines the given root with the cache entry below the folder entry.
    /// </summary>
    /// <param name="folder">The base folder.</param>
    /// <returns>The combined path.</returns>
    public static string CombineCacheIn(string folder)
    {
        return Path.Combine(CombineFolderIn(folder), StringTable.LookupString793());
    }

    /// <summary>
    /// Derives the folder two levels above the given path.
    /// </summary>
    /// <param name="installFolder">The path to start from.</param>
    /// <returns>The derived folder path, or null if not derivable.</returns>
    public static string? ParentFolderOf(string installFolder)
    {
        if (string.IsNullOrEmpty(installFolder))
        {
            return null;
        }

        // Malformed paths (invalid characters, a misplaced colon, too long) map to null. Any other
        // exception still propagates to the caller.
        try
        {
            // GetDirectoryName drops the last segment and GetParent climbs one more level, so
            // "C:\Apps\Tool\bin" gives "C:\Apps". A trailing separator only drops the empty tail,
            // so "C:\Apps\Tool\bin\" gives "C:\Apps\Tool".
            var dir = Path.GetDirectoryName(installFolder);

            // A root such as "C:\" has no directory name, and "C:\x" yields the root, whose parent
            // is null. Both cases return null.
            return string.IsNullOrEmpty(dir) ? null : Directory.GetParent(dir)?.FullName;
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return null;
        }
    }
}
