using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lormetra.Updater;

/// <summary>
///     A parsed <c>releases.json</c> release manifest.
///     Parsing is forward-compatible: unknown fields are ignored, and absent optional fields
///     fall back to sensible defaults. Instances are produced by <see cref="ManifestParser" />.
/// </summary>
public sealed class ReleaseManifest
{
    /// <summary>
    /// Defaults to 1; the parser never stores a value below 1.
    /// </summary>
    [JsonPropertyName("schemaVersion")] public int SchemaVersion { get; init; } = 1;

    [JsonPropertyName("plugin")] public string Plugin { get; init; } = string.Empty;

    /// <summary>
    /// The default is a placeholder with an empty version; parsed manifests always hold a validated
    /// release.
    /// </summary>
    [JsonPropertyName("latest")] public ReleaseInfo Latest { get; init; } = new();

    /// <summary>
    /// Holds only entries that parsed; may be empty.
    /// </summary>
    [JsonPropertyName("history")] public IReadOnlyList<ReleaseInfo> History { get; init; } = Array.Empty<ReleaseInfo>();
}
