/*
 * Collects the folder and file names the add-in uses and composes them into full paths.
 * Machine-wide items sit under an Autodesk\Revit\Addins folder in the common application data
 * folder. Per-user items sit under LocalApplicationData. Shared rule files live under a chosen
 * configuration root that is split into a read-only config folder and a read-write runtime folder.
 * Properties are recomputed on each read, so they always reflect the current environment and user.
 */
namespace Lormetra.ModelGuard.Core.Configuration;

public static class PathConstants
{
    public const string InstallFolderName = "Lormetra.ModelGuard";
    public const string LocalSubfolder = "Local";
    public const string CacheSubfolder = "cache";
    public const string ReadOnlyConfigFolderName = "01_Config_ReadOnly";
    public const string ReadWriteRuntimeFolderName = "02_Runtime_ReadWrite";
    public const string ConnectionFileName = "connection.json";
    /// <summary>Per-user client id file (%LOCALAPPDATA%\Lormetra\ModelGuard\client-id.txt).</summary>
    public const string ClientIdFileName = "client-id.txt";
    /// <summary>
    /// The cached copy and the shared settings file use the same file name and are told apart only
    /// by their folder.
    /// </summary>
    public const string CachedSettingsFileName = "Lormetra.ModelGuard.Settings.json";
    public const string SettingsFileName = "Lormetra.ModelGuard.Settings.json";
    public const string LogFileName = "Lormetra.ModelGuard.Log.csv";
    public const string ClientsFolderName = "Lormetra.ModelGuard.Clients";
    public const string UiPreferencesFileName = "ui-preferences.json";

    /// <summary>
    /// The folder is shared by every user of the machine, so the connection file beneath it applies
    /// to the whole computer.
    /// </summary>
    public static string InstallRoot =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Autodesk",
            "Revit",
            "Addins",
            InstallFolderName);

    public static string LocalRoot => Path.Combine(InstallRoot, LocalSubfolder);

    /// <summary>
    /// Unlike the cache and the client id, the connection file lives under the machine-wide install
    /// folder, not the per-user root.
    /// </summary>
    public static string ConnectionFilePath => Path.Combine(LocalRoot, ConnectionFileName);

    /// <summary>Per-user data root, outside the add-in installation folder.</summary>
    public static string UserDataRoot =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Lormetra",
            "ModelGuard");

    public static string ClientIdFilePath => Path.Combine(UserDataRoot, ClientIdFileName);

    public static string CacheFolderPath => Path.Combine(UserDataRoot, CacheSubfolder);

    public static string CachedSettingsFilePath => Path.Combine(CacheFolderPath, CachedSettingsFileName);

    public static string UiPreferencesFilePath => Path.Combine(UserDataRoot, UiPreferencesFileName);

    /// <summary>Previous per-user cache location, kept for one-time migration.</summary>
    public static string LegacyCachedSettingsFilePath =>
        Path.Combine(LocalRoot, CacheSubfolder, CachedSettingsFileName);

    public static string LegacyClientIdFilePath => Path.Combine(LocalRoot, ClientIdFileName);

    /// <summary>
    /// The claim marker's file name is written inline here instead of coming from a constant.
    /// </summary>
    public static string LegacyClientIdClaimFilePath => Path.Combine(LocalRoot, "client-id.claimed");

    public static string LegacyUiPreferencesFilePath => Path.Combine(LocalRoot, UiPreferencesFileName);

    public static string InitialConfigurationExePath =>
        Path.Combine(InstallRoot, "Lormetra.ModelGuard.InitialConfiguration.exe");

    /// <summary>
    /// The root is the folder the user picks, and nothing checks that it exists. An empty root
    /// yields just the relative name 01_Config_ReadOnly.
    /// </summary>
    public static string GetReadOnlyConfigFolderPath(string configurationRootPath)
    {
        return Path.Combine(configurationRootPath, ReadOnlyConfigFolderName);
    }

    public static string GetReadWriteRuntimeFolderPath(string configurationRootPath)
    {
        return Path.Combine(configurationRootPath, ReadWriteRuntimeFolderName);
    }

    /// <summary>
    /// Example: root S:\Rules gives S:\Rules\01_Config_ReadOnly\Lormetra.ModelGuard.Settings.json.
    /// </summary>
    public static string GetSettingsFilePath(string configurationRootPath)
    {
        return Path.Combine(GetReadOnlyConfigFolderPath(configurationRootPath), SettingsFileName);
    }

    /// <summary>
    /// Log and client files sit under the read-write runtime folder, while settings stay under the
    /// read-only config folder.
    /// </summary>
    public static string GetLogFilePath(string configurationRootPath)
    {
        return Path.Combine(GetReadWriteRuntimeFolderPath(configurationRootPath), LogFileName);
    }

    public static string GetClientsFolderPath(string configurationRootPath)
    {
        return Path.Combine(GetReadWriteRuntimeFolderPath(configurationRootPath), ClientsFolderName);
    }

    /// <summary>
    /// Reverses GetSettingsFilePath by going up two levels:
    /// C:\Shared\Rules\01_Config_ReadOnly\x.json gives C:\Shared\Rules. It does not check that the
    /// middle folder is named 01_Config_ReadOnly. It returns null when the path has no directory
    /// part, when that directory is a drive root, or when an argument, unsupported-format or
    /// too-long path exception is thrown.
    /// </summary>
    public static string? GetConfigurationRootPath(string configurationPath)
    {
        try
        {
            string? parentDirectory = Path.GetDirectoryName(configurationPath);
            return string.IsNullOrEmpty(parentDirectory)
                ? null
                : Directory.GetParent(parentDirectory)?.FullName;
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return null;
        }
    }
}
