using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Diagnostics.CodeAnalysis;

namespace Lormetra.Updater;

/// <summary>
///     Parses a `releases.json` release manifest.
///     Pure parsing only — no fetching, no file I/O, no Revit/WPF dependency. Any malformed
///     input yields a single <c>false</c> rather than throwing. Forward-compatible: unknown
///     fields are ignored, and absent optional fields default cleanly.
/// </summary>
public static class ManifestParser
{
    private const int MaxJsonDepth = 32;

    /// <param name="json">The raw manifest document text. <c>null</c> or invalid JSON returns <c>false</c>.</param>
    /// <param name="manifest">The populated manifest on success; <c>null</c> on failure.</param>
    /// <returns><c>true</c> when the document is a valid Lormetra release manifest.</returns>
    public static bool TryParse(string? json, [NotNullWhen(true)] out ReleaseManifest? manifest)
    {
        manifest = null;
        // Whitespace-only text counts as missing and returns false before the parser runs.
        if (json == null || string.IsNullOrWhiteSpace(json))
        {
            return false;
        }

        // Comments and trailing commas are tolerated for hand-edited files; the depth cap bounds
        // nesting in hostile input.
        JsonDocumentOptions options = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip,
            MaxDepth = MaxJsonDepth
        };

        try
        {
            using JsonDocument document = JsonDocument.Parse(json, options);
            JsonElement root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                return false;
            }

            // A manifest without a readable "latest" entry is rejected outright, unlike history
            // entries.
            if (!root.TryGetProperty("latest", out JsonElement latestEl)
                || !TryReadRelease(latestEl, out ReleaseInfo? latest))
            {
                return false;
            }

            List<ReleaseInfo> history = new List<ReleaseInfo>();
            // A missing or non-array history yields an empty list, not a failure.
            if (root.TryGetProperty("history", out JsonElement historyEl) && historyEl.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement entry in historyEl.EnumerateArray())
                {
                    // Bad history entries are dropped one by one, so a single malformed entry does
                    // not reject the manifest.
                    if (TryReadRelease(entry, out ReleaseInfo? release))
                    {
                        history.Add(release);
                    }
                }
            }

            manifest = new ReleaseManifest
            {
                SchemaVersion = ReadSchemaVersion(root),
                Plugin = GetString(root, "plugin") ?? string.Empty,
                Latest = latest,
                History = history
            };
            return true;
        }
        catch (Exception e) when (
            e is JsonException or ArgumentException or InvalidOperationException)
        {
            return false;
        }
    }

    /// <param name="element">A JSON object node for a single release entry.</param>
    /// <param name="release">The populated release on success; <c>null</c> on failure.</param>
    /// <returns>
    ///     <c>true</c> when the node is an object with a syntactically valid <c>version</c>;
    ///     <c>false</c> for a non-object node or a missing/invalid version string.
    /// </returns>
    private static bool TryReadRelease(JsonElement element, [NotNullWhen(true)] out ReleaseInfo? release)
    {
        release = null;
        if (element.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        string? version = GetString(element, "version");
        // The string is kept as written; SemVer parsing here only gates validity.
        if (version == null || !SemVer.TryParse(version, out _))
        {
            return false; // version is the only mandatory field on a release.
        }

        release = new ReleaseInfo
        {
            Version = version,
            ReleaseDate = GetString(element, "releaseDate"),
            FileName = GetString(element, "fileName"),
            DownloadUrl = GetString(element, "downloadUrl"),
            Sha256 = ReadSha256(element),
            RevitVersions = ReadStringList(element, "revitVersions", acceptNumbers: true),
            Critical = element.TryGetProperty("critical", out JsonElement critEl) && critEl.ValueKind == JsonValueKind.True,
            MinimumVersion = GetString(element, "minimumVersion"),
            Changelog = ReadStringList(element, "changelog", acceptNumbers: false)
        };
        return true;
    }

    /// <param name="root">The parsed manifest root object.</param>
    /// <returns>The <c>schemaVersion</c> integer, defaulting to <c>1</c> when absent or non-numeric.</returns>
    private static int ReadSchemaVersion(JsonElement root)
    {
        // Zero, negative, fractional or out-of-range values all fall back to 1.
        return root.TryGetProperty("schemaVersion", out JsonElement schemaEl) && schemaEl.ValueKind == JsonValueKind.Number && schemaEl.TryGetInt32(out int schemaVersion) && schemaVersion >= 1 ? schemaVersion : 1;
    }

    /// <param name="obj">The object to read from.</param>
    /// <param name="name">The property name to read.</param>
    /// <returns>The trimmed string value, or <c>null</c> when the property is absent, not a string, or blank.</returns>
    private static string? GetString(JsonElement obj, string name)
    {
        if (!obj.TryGetProperty(name, out JsonElement valueEl) || valueEl.ValueKind != JsonValueKind.String)
        {
            return null;
        }

        string? value = valueEl.GetString()?.Trim();
        // Blank-after-trim counts as absent, so callers never see an empty string from here.
        return string.IsNullOrEmpty(value) ? null : value;
    }

    /// <param name="obj">The release entry object to read the checksum from.</param>
    /// <returns>The normalised lowercase 64-character SHA-256, or <c>null</c> when invalid.</returns>
    private static string? ReadSha256(JsonElement obj)
    {
        // An invalid checksum becomes null instead of failing the release.
        return Sha256Hex.TryNormalize(GetString(obj, "sha256"), out string normalized) ? normalized : null;
    }

    /// <param name="obj">The object to read the array from.</param>
    /// <param name="name">The property name of the array.</param>
    /// <param name="acceptNumbers">
    ///     When <c>true</c>, numeric JSON entries are coerced to their text form (used for
    ///     <c>revitVersions</c>, which real manifests sometimes emit as numbers).
    /// </param>
    /// <returns>
    ///     The non-empty trimmed entries of the named array; an empty list when the property is
    ///     absent or not an array, and non-string/number entries are skipped.
    /// </returns>
    private static IReadOnlyList<string> ReadStringList(JsonElement obj, string name, bool acceptNumbers)
    {
        if (!obj.TryGetProperty(name, out JsonElement arrayEl) || arrayEl.ValueKind != JsonValueKind.Array)
        {
            return Array.Empty<string>();
        }

        List<string> values = new List<string>();
        foreach (JsonElement item in arrayEl.EnumerateArray())
        {
            string? text = null;
            if (item.ValueKind == JsonValueKind.String)
            {
                text = item.GetString();
            }
            else if (acceptNumbers && item.ValueKind == JsonValueKind.Number)
            {
                // Raw text keeps the number exactly as written, e.g. 2024 becomes "2024" without
                // reformatting.
                text = item.GetRawText();
            }

            text = text?.Trim();
            if (!string.IsNullOrEmpty(text))
            {
                values.Add(text);
            }
        }

        return values;
    }
}
