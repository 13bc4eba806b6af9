using System;
using System.IO;
using Strings;

namespace HiddenReasons;

/// <summary>
/// Plugin preferences persisted under the user's application data folder:
/// the interface language and whether update checks are enabled, each in
/// its own one-line file.
/// </summary>
public static class UpdatePreferences
{
    /// <summary>
    /// Initialized before UpdateChecksPath, which depends on it; the field order must stay as it
    /// is.
    /// </summary>
    private static readonly string SettingsPath = ResolveSettingsPath();

    private static bool _useRussian = false;

    private static bool _updateChecksEnabled = true;

    /// <summary>
    /// Put in the same folder as the language file, under a different file name.
    /// </summary>
    private static readonly string UpdateChecksPath = Path.Combine(
        Path.GetDirectoryName(SettingsPath) ?? string.Empty,
        StringTable.StringResource27());

    /// <summary>
    /// A per-user path under roaming AppData, built from three segments.
    /// </summary>
    private static string ResolveSettingsPath()
    {
        string root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        return Path.Combine(root, StringTable.StringResource0(),
                            StringTable.StringResource23(),
                            StringTable.StringResource24());
    }

    /// <summary>Active language mode.</summary>
    public static bool UseRussian
    {
        get => _useRussian;
        set => _useRussian = value;
    }

    /// <summary>Whether update checks are enabled.</summary>
    public static bool UpdateChecksEnabled
    {
        get => _updateChecksEnabled;
        set => _updateChecksEnabled = value;
    }

    /// <summary>Loads both persisted settings from their own files.</summary>
    public static void LoadSettings()
    {
        // Runs first and handles its own errors, so a fault in the language file cannot stop it.
        LoadUpdateChecks();
        try
        {
            if (!File.Exists(SettingsPath)) return;

            // Trimming and lowering the case make the match tolerant of whitespace and
            // capitalization.
            string text = File.ReadAllText(SettingsPath).Trim().ToLowerInvariant();
            // An unrecognized value leaves the current language unchanged.
            if (text == StringTable.StringResource4())
            {
                _useRussian = true;
            }
            else if (text == StringTable.StringResource3())
            {
                _useRussian = false;
            }
        }
        catch
        {
            // Settings I/O is best-effort. A bad file shouldn't crash
            // plugin startup; keep the default.
        }
    }

    /// <summary>Saves both settings.</summary>
    public static void SaveSettings()
    {
        // Saved on its own, so a failure writing the language file does not affect it.
        SaveUpdateChecks();
        try
        {
            string? dir = Path.GetDirectoryName(SettingsPath);
            // Directory.Exists(null) returns false, so a null directory reaches CreateDirectory
            // and its exception is swallowed.
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir!);
            File.WriteAllText(SettingsPath, _useRussian ? StringTable.StringResource4() : StringTable.StringResource3());
        }
        catch
        {
            // Best-effort persistence.
        }
    }

    private static void LoadUpdateChecks()
    {
        try
        {
            if (!File.Exists(UpdateChecksPath)) return;

            string text = File.ReadAllText(UpdateChecksPath).Trim().ToLowerInvariant();
            // Unrecognized text keeps the current value; only read errors force it back to true.
            if (text == StringTable.StringResource25()) _updateChecksEnabled = false;
            else if (text == StringTable.StringResource26()) _updateChecksEnabled = true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A file that cannot be read re-enables checks instead of leaving an earlier value in
            // place.
            _updateChecksEnabled = true;
        }
    }

    private static void SaveUpdateChecks()
    {
        try
        {
            string? dir = Path.GetDirectoryName(UpdateChecksPath);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir!);
            File.WriteAllText(UpdateChecksPath,
                _updateChecksEnabled ? StringTable.StringResource26() : StringTable.StringResource25());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Best-effort persistence; a failure here must not tear down a Revit command.
        }
    }
}
