/*
 * Describes the install work handed to the elevated process. PreparedInstallPackage holds one
 * fetched MSI in memory, while InstallJob and its InstallJobItem entries are serialized with
 * System.Text.Json under the fixed camelCase names set by JsonPropertyName. All properties are
 * read-only or init-only, so a changed item is made as a copy through WithMsiPath.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lormetra.UpdateManager.Core
{
    /// <summary>
    /// Один полученный MSI, готовый к исполнению в повышенном процессе.
    /// </summary>
    public sealed class PreparedInstallPackage
    {
        public PreparedInstallPackage(string pluginName, string targetVersion, string msiPath, string sha256, IReadOnlyList<string> targetRevitYears)
        {
            PluginName = pluginName;
            TargetVersion = targetVersion;
            MsiPath = msiPath;
            Sha256 = sha256;
            TargetRevitYears = targetRevitYears;
        }

        public string PluginName { get; }

        public string TargetVersion { get; }

        /// <summary>Абсолютный путь к MSI.</summary>
        public string MsiPath { get; }

        public string Sha256 { get; }

        public IReadOnlyList<string> TargetRevitYears { get; }
    }

    /// <summary>
    /// Элемент пакетного job: плагин, целевая версия, путь к MSI, ожидаемый SHA-256,
    /// путь лога и затронутые Revit-годы.
    /// </summary>
    public sealed class InstallJobItem
    {
        /// <summary>
        /// Возвращает копию item с заменённым MsiPath. Остальные свойства не меняются.
        /// </summary>
        public InstallJobItem WithMsiPath(string msiPath)
        {
            // Copies all six properties; TargetRevitYears is the same list reference, not a new
            // list.
            return new InstallJobItem
            {
                PluginName = PluginName,
                TargetVersion = TargetVersion,
                MsiPath = msiPath,
                ExpectedSha256 = ExpectedSha256,
                LogPath = LogPath,
                TargetRevitYears = TargetRevitYears
            };
        }

        /// <summary>
        /// The JSON name is fixed here, so renaming the C# property leaves the job file format
        /// unchanged.
        /// </summary>
        [JsonPropertyName("pluginName")]
        public string PluginName { get; init; } = string.Empty;

        [JsonPropertyName("targetVersion")]
        public string TargetVersion { get; init; } = string.Empty;

        [JsonPropertyName("msiPath")]
        public string MsiPath { get; init; } = string.Empty;

        /// <summary>
        /// String properties default to empty, so a field missing from the JSON reads as an empty
        /// string rather than null.
        /// </summary>
        [JsonPropertyName("expectedSha256")]
        public string ExpectedSha256 { get; init; } = string.Empty;

        [JsonPropertyName("logPath")]
        public string LogPath { get; init; } = string.Empty;

        [JsonPropertyName("targetRevitYears")]
        public IReadOnlyList<string> TargetRevitYears { get; init; } = Array.Empty<string>();
    }

    public sealed class InstallJob
    {
        [JsonPropertyName("createdUtc")]
        public DateTime CreatedUtc { get; init; }

        [JsonPropertyName("agentModePresent")]
        public bool AgentModePresent { get; init; }

        /// <summary>
        /// Without an items field, the job has an empty list rather than null.
        /// </summary>
        [JsonPropertyName("items")]
        public IReadOnlyList<InstallJobItem> Items { get; init; } = Array.Empty<InstallJobItem>();
    }
}
