/*
 * Holds a deserialized JSON update manifest; absent keys keep non-null defaults, such as an empty
 * string, a blank ReleaseInfo or an empty history.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lormetra.Updater;

/// <summary>
/// A parsed update manifest.
/// </summary>
public sealed class ReleaseManifest {
	[JsonPropertyName("schemaVersion")]
	public int SchemaVersion { get; set; } = 1;

	[JsonPropertyName("plugin")]
	public string Plugin { get; set; } = string.Empty;

	/// <summary>
	/// UpdateChecker reads Latest.Version with no null check, so this default matters when the key
	/// is absent.
	/// </summary>
	[JsonPropertyName("latest")]
	public ReleaseInfo Latest { get; set; } = new ReleaseInfo();

	[JsonPropertyName("history")]
	public IReadOnlyList<ReleaseInfo> History { get; set; } = Array.Empty<ReleaseInfo>();
}
