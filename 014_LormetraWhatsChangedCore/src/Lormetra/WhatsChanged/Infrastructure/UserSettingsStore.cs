/*
 * Loads and saves one user's settings as indented JSON at a path fixed when the store is built.
 * Load falls back to fresh defaults when the file is missing or cannot be read or parsed, and Save
 * creates the folder before it writes, so the two can be called in any order.
 */
using System.IO;
using System.Text.Json;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Infrastructure;

/// <summary>
/// Reads and writes the per-user <see cref="UserSettings"/> JSON file, by default
/// %LOCALAPPDATA%\Lormetra\WhatsChanged\UserSettings.json beside the project databases.
/// </summary>
public sealed class UserSettingsStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    /// <summary>
    /// A null path picks the default location; the path is set only here and never changes
    /// afterwards.
    /// </summary>
    public UserSettingsStore(string? settingsPath = null)
    {
        SettingsPath = settingsPath ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Lormetra", "WhatsChanged", "UserSettings.json");
    }

    public string SettingsPath { get; }

    /// <summary>A missing or unreadable file gives the defaults.</summary>
    public UserSettings Load()
    {
        // Only IO, access and JSON errors are swallowed; any other exception still propagates out
        // of Load.
        try
        {
            // A file that holds the JSON literal null deserializes to null, which also falls back
            // to the defaults.
            if (File.Exists(SettingsPath))
                return JsonSerializer.Deserialize<UserSettings>(File.ReadAllText(SettingsPath), Options) ?? new UserSettings();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
        }

        return new UserSettings();
    }

    public void Save(UserSettings settings)
    {
        var directory = Path.GetDirectoryName(SettingsPath);
        // GetDirectoryName gives an empty or null result for a bare file name, and then the file
        // is written relative to the current directory without creating a folder.
        if (!string.IsNullOrWhiteSpace(directory))
            Directory.CreateDirectory(directory);
        File.WriteAllText(SettingsPath, JsonSerializer.Serialize(settings, Options));
    }
}
