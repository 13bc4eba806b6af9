using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace Lormetra.Updater
{
    /// <summary>
    /// Parses release-manifest schema v1 with System.Text.Json. Lenient defaults are explicit
    /// (invalid mandatory SemVer → null).
    /// </summary>
    public static class ManifestParser
    {
        /// <summary>
        /// Maximum JSON object/array nesting depth accepted for a manifest.
        /// </summary>
        private const int MaxJsonDepth = 32;

        /// <summary>
        /// Whether the element is a syntactically valid SemVer 2.0.0 release (build is ignored in
        /// comparison, but is still accepted by the parser).
        /// </summary>
        private static bool TryReadRelease(JsonElement element, [NotNullWhen(true)] out ReleaseInfo? release)
        {
            release = null;

            // Non-object entries are rejected instead of throwing, so one malformed array item
            // does not break the whole manifest.
            if (element.ValueKind != JsonValueKind.Object)
                return false;

            var version = GetString(element, "version");
            // The version is checked by parsing but stored as the original trimmed text, not in a
            // re-formatted form.
            if (version == null || !SemVer.TryParse(version, out _))
                return false;

            release = new ReleaseInfo
            {
                Version = version,
                ReleaseDate = GetString(element, "releaseDate"),
                FileName = GetString(element, "fileName"),
                DownloadUrl = GetString(element, "downloadUrl"),
                Sha256 = ReadSha256(element),
                RevitVersions = ReadStringList(element, "revitVersions", acceptNumbers: true),
                Critical = element.TryGetProperty("critical", out var critical)
                    && critical.ValueKind == JsonValueKind.True,
                MinimumVersion = GetString(element, "minimumVersion"),
                Changelog = ReadStringList(element, "changelog", acceptNumbers: false),
            };
            return true;
        }

        /// <summary>
        /// schemaVersion: a positive integer; everything else (missing, zero, negative, non-number)
        /// defaults to 1.
        /// </summary>
        private static int ReadSchemaVersion(JsonElement root)
        {
            if (root.TryGetProperty("schemaVersion", out var element)
                && element.ValueKind == JsonValueKind.Number
                && element.TryGetInt32(out var value)
                && value >= 1)
            {
                return value;
            }

            return 1;
        }

        /// <summary>
        /// String property: trimmed; empty becomes null. Non-string values → null.
        /// </summary>
        private static string? GetString(JsonElement obj, string name)
        {
            if (!obj.TryGetProperty(name, out var element) || element.ValueKind != JsonValueKind.String)
                return null;

            // Whitespace-only strings become null, so callers test only for null and never for
            // blank.
            var value = element.GetString()?.Trim();
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// Normalized SHA-256 (64 hex, lowercase); missing or invalid → null.
        /// </summary>
        private static string? ReadSha256(JsonElement obj)
        {
            var raw = GetString(obj, "sha256");
            return Sha256Hex.TryNormalize(raw, out var normalized) ? normalized : null;
        }

        /// <summary>
        /// Array of strings (non-array or missing → empty array); numbers are accepted only when
        /// <paramref name="acceptNumbers"/> is true (revitVersions).
        /// </summary>
        private static System.Collections.Generic.IReadOnlyList<string> ReadStringList(
            JsonElement obj, string name, bool acceptNumbers)
        {
            if (!obj.TryGetProperty(name, out var element) || element.ValueKind != JsonValueKind.Array)
                return Array.Empty<string>();

            var result = new System.Collections.Generic.List<string>();
            foreach (var item in element.EnumerateArray())
            {
                string? text = null;

                if (item.ValueKind == JsonValueKind.String)
                {
                    text = item.GetString();
                }
                else if (acceptNumbers && item.ValueKind == JsonValueKind.Number)
                {
                    // Raw text keeps a number as written, so 2024 becomes "2024" with no culture
                    // formatting.
                    text = item.GetRawText();
                }

                // Blank entries and unsupported kinds such as null, bool or object are dropped
                // silently instead of failing the list.
                text = text?.Trim();
                if (!string.IsNullOrEmpty(text))
                    result.Add(text);
            }

            return result;
        }
    }
}
