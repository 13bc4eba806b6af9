using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Lormetra.Updater
{
    /// <summary>
    /// A plugin release from the update manifest.
    /// </summary>
    /// <remarks>
    /// System.Text.Json maps each property exactly, without a naming policy, so every
    /// reader-facing name carries [JsonPropertyName] — the wire keys are the documented manifest
    /// keys (version, releaseDate, …, critical, minimumVersion, changelog).
    /// </remarks>
    public sealed class ReleaseInfo
    {
        /// <summary>Release version, SemVer 2.0.0 (MAJOR.MINOR.PATCH[-prerelease][+build]).</summary>
        [JsonPropertyName("version")]
        public string Version { get; set; } = string.Empty;

        /// <summary>Release date in YYYY-MM-DD format, an opaque string.</summary>
        [JsonPropertyName("releaseDate")]
        public string? ReleaseDate { get; set; }

        /// <summary>Installer file name; null if not specified.</summary>
        [JsonPropertyName("fileName")]
        public string? FileName { get; set; }

        /// <summary>Absolute https URL of the installer download; null if not specified.</summary>
        [JsonPropertyName("downloadUrl")]
        public string? DownloadUrl { get; set; }

        /// <summary>
        /// Normalized SHA-256 of the installer (64 lowercase hex characters, no prefix/separators);
        /// null if the field is missing or invalid. The consumer (plugin) compares it against the
        /// actual installer hash — this library only normalizes and reports the value.
        /// </summary>
        [JsonPropertyName("sha256")]
        public string? Sha256 { get; set; }

        /// <summary>
        /// Revit versions the release supports ("2023"/"2024"/"2025"/"2026" — a string or a number).
        /// An empty list means the manifest did not specify them (this is not "supports everything").
        /// </summary>
        [JsonPropertyName("revitVersions")]
        public IReadOnlyList<string> RevitVersions { get; set; } = Array.Empty<string>();

        /// <summary>Critical release; plugin code may surface it more noticeably.</summary>
        [JsonPropertyName("critical")]
        public bool Critical { get; set; }

        /// <summary>
        /// The lowest version from which a direct upgrade is possible (MAJOR.MINOR.PATCH); null if
        /// not specified — in that case the library considers any update to the release possible
        /// (<see cref="UpdateInfo.IsUpdateAvailable"/>).
        /// </summary>
        [JsonPropertyName("minimumVersion")]
        public string? MinimumVersion { get; set; }

        /// <summary>Change list for the release (plain strings, possibly empty).</summary>
        [JsonPropertyName("changelog")]
        public IReadOnlyList<string> Changelog { get; set; } = Array.Empty<string>();
    }
}
