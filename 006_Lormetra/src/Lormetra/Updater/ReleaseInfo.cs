using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lormetra.Updater;

/// <summary>
///     One version of a plugin as described in <c>releases.json</c>.
///     Only <see cref="Version" /> is required; every other field may be absent, in which case
///     it takes its default. Unknown fields present in the document are ignored.
/// </summary>
public sealed class ReleaseInfo
{
    /// <summary>
    /// Empty only for an instance built directly; parsed instances always carry a version that
    /// passed SemVer.
    /// </summary>
    [JsonPropertyName("version")] public string Version { get; init; } = string.Empty;

    [JsonPropertyName("releaseDate")] public string? ReleaseDate { get; init; }

    [JsonPropertyName("fileName")] public string? FileName { get; init; }

    [JsonPropertyName("downloadUrl")] public string? DownloadUrl { get; init; }

    /// <summary>
    /// When parsed, this is either null or the normalised checksum form.
    /// </summary>
    [JsonPropertyName("sha256")] public string? Sha256 { get; init; }

    /// <summary>
    /// Never null by default; parsed entries hold trimmed, non-empty text.
    /// </summary>
    [JsonPropertyName("revitVersions")] public IReadOnlyList<string> RevitVersions { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Defaults to false when absent.
    /// </summary>
    [JsonPropertyName("critical")] public bool Critical { get; init; }

    [JsonPropertyName("minimumVersion")] public string? MinimumVersion { get; init; }

    [JsonPropertyName("changelog")] public IReadOnlyList<string> Changelog { get; init; } = Array.Empty<string>();
}
