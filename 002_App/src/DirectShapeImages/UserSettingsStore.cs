/*
 * Persists user settings as camel-cased, indented JSON at a single path fixed in the constructor.
 * Without an explicit path, the constructor builds one under the application-data folder, or the
 * temp folder when that is empty, and copies a same-named file from the assembly's directory there
 * if the target does not exist yet. Load migrates the raw text before deserializing and returns
 * fresh defaults on any failure; Save creates the directory and rewrites the file, swallowing
 * errors.
 */
using Lormetra.Segments.Core.Models;
using Resources;
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace DirectShapeImages
{
    public sealed class UserSettingsStore : Lormetra.Segments.Core.Abstractions.IUserSettingsStore
    {
        private readonly string _settingsPath;

        public UserSettingsStore(string? settingsPath = null)
        {
            // An explicit path skips both the default lookup and the copy step, whether or not
            // that file exists.
            if (settingsPath is not null)
            {
                _settingsPath = settingsPath;
                return;
            }

            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string defaultPath = !String.IsNullOrEmpty(appData)
                ? Path.Combine(appData, StringTable.CachedText000(), StringTable.CachedText016(), StringTable.CachedString781())
                : Path.Combine(Path.GetTempPath(), StringTable.CachedText016(), StringTable.CachedString781());

            try
            {
                if (!File.Exists(defaultPath))
                {
                    string? assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    if (!String.IsNullOrEmpty(assemblyDirectory))
                    {
                        string legacy = Path.Combine(assemblyDirectory, StringTable.CachedString781());
                        if (File.Exists(legacy))
                        {
                            string? parent = Path.GetDirectoryName(defaultPath);
                            if (!String.IsNullOrEmpty(parent)) Directory.CreateDirectory(parent);
                            // With overwrite false, a file that appears between the existence
                            // check and the copy is kept, and the resulting exception is swallowed
                            // by the catch below.
                            File.Copy(legacy, defaultPath, overwrite: false);
                        }
                    }
                }
            }
            catch
            {
                // Settings uses defaults when no readable settings file exists.
            }

            // Assigned even when the copy failed, so Load then simply finds no file and returns
            // defaults.
            _settingsPath = defaultPath;
        }

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true
        };

        public UserSettings Load()
        {
            if (!File.Exists(_settingsPath))
                return new UserSettings();

            try
            {
                string json = File.ReadAllText(_settingsPath);
                // The deserializer only ever sees the migrated text, never the file contents
                // directly.
                string migrated = UserSettingsJson.MigrateLegacyLanguage(json);
                // A JSON literal null deserializes to null, hence the fallback to a new instance.
                return JsonSerializer.Deserialize<UserSettings>(migrated, JsonOptions)
                       ?? new UserSettings();
            }
            catch
            {
                return new UserSettings();
            }
        }

        public void Save(UserSettings settings)
        {
            try
            {
                string? directory = Path.GetDirectoryName(_settingsPath);
                if (!String.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);

                string json = JsonSerializer.Serialize(settings, JsonOptions);
                // The whole file is rewritten on every save; a failure part-way can leave a
                // truncated file, which Load then reads as defaults.
                File.WriteAllText(_settingsPath, json);
            }
            catch
            {
                // Settings are best-effort persistence; the runtime state stays valid in memory.
            }
        }
    }
}
