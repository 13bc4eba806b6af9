/*
 * Each setter reloads the file, changes one field and writes the whole object back, so the other
 * preference is kept.
 */
using System;
using System.IO;
using System.Text.Json.Serialization;
using Lormetra.ModelGuard.Core.Localization;

namespace AccessPolicy;

/// <summary>
/// The user's hub preferences (language and update checks) in ui-preferences.json under the
/// per-user data root. An unreadable or missing file gives the defaults: no saved language, update
/// checks on.
/// </summary>
public sealed class UiPreferencesStore
{
    private readonly string _path;

    public UiPreferencesStore(string? path)
    {
        // A null path selects the default per-user file.
        _path = path ?? PathConstants.UiPreferencesFilePath;
    }

    public UiLanguage? GetLanguage() => Load().Language;

    public void SetLanguage(UiLanguage language)
    {
        var preferences = Load();
        preferences.Language = language;
        Save(preferences);
    }

    public bool LoadUpdateChecksEnabled() => Load().UpdateChecksEnabled;

    public void SaveUpdateChecksEnabled(bool enabled)
    {
        var preferences = Load();
        preferences.UpdateChecksEnabled = enabled;
        Save(preferences);
    }

    /// <summary>
    /// Only IO and access errors are swallowed; any other exception passes to the caller.
    /// </summary>
    private Preferences Load()
    {
        try
        {
            if (File.Exists(_path)
                && ConfigurationJsonSerializer.TryDeserialize<Preferences>(File.ReadAllText(_path), out var preferences)
                && preferences != null)
                return preferences;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }

        return new Preferences();
    }

    private void Save(Preferences preferences)
    {
        // Creates the folder first, so the first save works on a fresh profile.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, ConfigurationJsonSerializer.Serialize(preferences));
    }

    private sealed class Preferences
    {
        [JsonPropertyName("language")]
        public UiLanguage? Language { get; set; }

        /// <summary>
        /// A file without this key still reads as true, because the initializer sets it before
        /// deserialization.
        /// </summary>
        [JsonPropertyName("updateChecksEnabled")]
        public bool UpdateChecksEnabled { get; set; } = true;
    }
}
