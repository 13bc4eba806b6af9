/*
 * Re-checks an install job read from disk and rebuilds it from checked values. Plugin names must
 * be in LormetraProductCatalog, package and job files must sit under the expected Lormetra\Updater
 * folders or an extra allowed root, and Revit years must be in the supported list. Validate stops
 * at the first problem and returns its reason through InstallJobValidationResult. On success the
 * returned job carries catalog names, absolute paths, fresh log paths and the caller's agent-mode
 * flag in place of the values from the file. Both path checks start with IsPlainLocalPath, which
 * accepts only absolute drive paths already in canonical form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Lormetra.Updater;

namespace Lormetra.UpdateManager.Core;

/// <summary>Result of re-validating an install job.</summary>
public sealed class InstallJobValidationResult
{
    /// <summary>
    /// The constructor is private, so results come only from Ok or Fail. IsValid is derived from
    /// whether a job is present, so a failure never carries a job and a success carries an empty
    /// reason.
    /// </summary>
    private InstallJobValidationResult(InstallJob? job, string reason)
    {
        Job = job;
        Reason = reason;
    }

    public bool IsValid => Job != null;

    public InstallJob? Job { get; }

    public string Reason { get; }

    internal static InstallJobValidationResult Ok(InstallJob job) => new(job, string.Empty);

    internal static InstallJobValidationResult Fail(string reason) => new(null, reason);
}

/// <summary>
/// Re-validates install job JSON.
/// Only known Lormetra plugins, cache paths, and supported Revit years are accepted.
/// </summary>
public static class InstallJobValidator
{
    /// <summary>Upper bound on packages per install job.</summary>
    public const int MaxItems = 8;

    private const int MaxVersionLength = 64;

    /// <summary>
    /// Job files must be named install-job- followed by exactly 32 hex digits, matched
    /// case-insensitively.
    /// </summary>
    private static readonly Regex JobFileNameRegex = new(
        @"^install-job-[0-9a-f]{32}\.json$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Requires a drive letter, colon and backslash at the start, so relative, UNC and device paths
    /// all fail.
    /// </summary>
    private static readonly Regex DriveRootRegex = new(@"^[A-Za-z]:\\", RegexOptions.CultureInvariant);

    /// <summary>
    /// The size of this list also caps how many years one item may list, in TryNormalizeYears.
    /// </summary>
    public static IReadOnlyList<string> SupportedRevitYears { get; } = new[] { "2023", "2024", "2025", "2026", "2027" };

    public static InstallJobValidationResult Validate(
        InstallJob job,
        string logsDirectory,
        bool agentModePresent,
        IReadOnlyList<string>? extraAllowedDownloadRoots = null)
    {
        if (job == null || job.Items == null || job.Items.Count == 0)
        {
            return InstallJobValidationResult.Fail("The job has no items.");
        }

        if (job.Items.Count > MaxItems)
        {
            return InstallJobValidationResult.Fail("The job has too many items.");
        }

        if (string.IsNullOrWhiteSpace(logsDirectory))
        {
            return InstallJobValidationResult.Fail("The logs folder is not available.");
        }

        // One stamp serves all rebuilt items, so their log names share a suffix; any log paths
        // stored in the file are ignored.
        var stamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss");
        // Keyed by the catalog's spelling, so "lormetra.segments" and "Lormetra.Segments" count as
        // the same plugin.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var normalizedItems = new List<InstallJobItem>(job.Items.Count);

        foreach (var item in job.Items)
        {
            if (item == null)
            {
                return InstallJobValidationResult.Fail("The job contains an empty item.");
            }

            // The catalog lookup trims and ignores case; from here on the product's own PluginName
            // is used.
            if (!LormetraProductCatalog.TryFindByPluginName(item.PluginName, out var product))
            {
                return InstallJobValidationResult.Fail("Unknown plugin in the job.");
            }

            if (!seen.Add(product!.PluginName))
            {
                return InstallJobValidationResult.Fail("The same plugin appears twice in the job.");
            }

            if (!IsValidVersion(item.TargetVersion))
            {
                return InstallJobValidationResult.Fail("Invalid version for " + product.PluginName + ".");
            }

            if (!Sha256Hex.TryNormalize(item.ExpectedSha256, out var sha))
            {
                return InstallJobValidationResult.Fail("Invalid SHA-256 for " + product.PluginName + ".");
            }

            if (!IsAllowedPackagePath(item.MsiPath, product.PluginName, extraAllowedDownloadRoots))
            {
                return InstallJobValidationResult.Fail("Package path for " + product.PluginName + " is outside the allowed folder.");
            }

            if (!TryNormalizeYears(item.TargetRevitYears, out var years))
            {
                return InstallJobValidationResult.Fail("Unsupported Revit year for " + product.PluginName + ".");
            }

            // The rebuilt item takes its name from the catalog and uses the trimmed version, the
            // full MSI path, the normalized hash and the sorted years.
            normalizedItems.Add(new InstallJobItem
            {
                PluginName = product.PluginName,
                TargetVersion = item.TargetVersion.Trim(),
                MsiPath = Path.GetFullPath(item.MsiPath),
                ExpectedSha256 = sha,
                LogPath = Path.Combine(logsDirectory, product.PluginName + "-" + stamp + ".log"),
                TargetRevitYears = years,
            });
        }

        // CreatedUtc is kept from the file, but AgentModePresent comes from the caller's current
        // check.
        var normalized = new InstallJob
        {
            CreatedUtc = job.CreatedUtc,
            AgentModePresent = agentModePresent,
            Items = normalizedItems,
        };

        return InstallJobValidationResult.Ok(normalized);
    }

    /// <summary>
    /// Accepts only <c>...\Lormetra\Updater\downloads\{PluginName}\{PluginName}-vX.Y.Z.msi</c>,
    /// or the same layout under one of the extra allowed roots.
    /// </summary>
    public static bool IsAllowedPackagePath(
        string path,
        string pluginName,
        IReadOnlyList<string>? extraAllowedRoots = null)
    {
        if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(pluginName))
        {
            return false;
        }

        // Rejects anything that is not already an absolute, canonical drive path before its parts
        // are examined.
        if (!IsPlainLocalPath(path))
        {
            return false;
        }

        var fileName = Path.GetFileName(path);
        // The plugin name is escaped because it contains dots; e.g.
        // "Lormetra.Segments-v2.0.1-beta.msi" matches.
        var pattern = "^" + Regex.Escape(pluginName) + "-v\\d+\\.\\d+\\.\\d+(?:[-+][0-9A-Za-z.\\-+]+)?\\.msi$";
        if (!Regex.IsMatch(fileName, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
        {
            return false;
        }

        // The parent folder must be named after the plugin, e.g.
        // ...\downloads\Lormetra.Segments\Lormetra.Segments-v2.0.1.msi.
        var pluginDir = Path.GetDirectoryName(path);
        if (string.IsNullOrEmpty(pluginDir)
            || !string.Equals(Path.GetFileName(pluginDir), pluginName, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // For D:\Lormetra\Updater\downloads\Lormetra.Segments\Lormetra.Segments-v2.0.1.msi this is
        // D:\Lormetra\Updater\downloads, which splits into four parts and passes EndsWithSegments
        // below.
        var downloadsRoot = Path.GetDirectoryName(pluginDir);
        if (string.IsNullOrEmpty(downloadsRoot))
        {
            return false;
        }

        // An extra root must equal the downloads root after full-path normalization and
        // trailing-separator trimming, so a folder deeper below it does not count.
        if (extraAllowedRoots != null)
        {
            foreach (var extra in extraAllowedRoots)
            {
                if (!string.IsNullOrWhiteSpace(extra) && PathsEqual(downloadsRoot, extra))
                {
                    return true;
                }
            }
        }

        // With no extra root matching, the root must end in Lormetra\Updater\downloads, below at
        // least one more folder.
        return EndsWithSegments(downloadsRoot, "Lormetra", "Updater", "downloads");
    }

    /// <summary>
    /// Uses the same scheme as IsAllowedPackagePath, applied to job files. The path must be a
    /// canonical drive path with a name matching JobFileNameRegex. Its parent folder must equal an
    /// extra root or end in Lormetra\Updater\jobs.
    /// </summary>
    public static bool IsAllowedJobFilePath(
        string path,
        IReadOnlyList<string>? extraAllowedRoots = null)
    {
        if (string.IsNullOrWhiteSpace(path) || !IsPlainLocalPath(path))
        {
            return false;
        }

        if (!JobFileNameRegex.IsMatch(Path.GetFileName(path)))
        {
            return false;
        }

        var dir = Path.GetDirectoryName(path);
        if (string.IsNullOrEmpty(dir))
        {
            return false;
        }

        if (extraAllowedRoots != null)
        {
            foreach (var extra in extraAllowedRoots)
            {
                if (!string.IsNullOrWhiteSpace(extra) && PathsEqual(dir, extra))
                {
                    return true;
                }
            }
        }

        return EndsWithSegments(dir, "Lormetra", "Updater", "jobs");
    }

    private static bool IsValidVersion(string? version)
    {
        // The length cap is applied before SemVer.TryParse, so overly long strings are rejected
        // without being parsed.
        if (string.IsNullOrWhiteSpace(version) || version!.Length > MaxVersionLength)
        {
            return false;
        }

        return SemVer.TryParse(version, out _);
    }

    private static bool TryNormalizeYears(IReadOnlyList<string>? raw, out IReadOnlyList<string> years)
    {
        years = Array.Empty<string>();
        // The count limit equals the size of the supported list (five) and is checked before
        // de-duplication, so six entries fail even if some repeat.
        if (raw == null || raw.Count == 0 || raw.Count > SupportedRevitYears.Count)
        {
            return false;
        }

        var set = new SortedSet<string>(StringComparer.Ordinal);
        foreach (var y in raw)
        {
            // Entries are trimmed and must match a supported year exactly; a single null or
            // unknown entry fails the whole list.
            var t = y?.Trim();
            if (t == null || !SupportedRevitYears.Contains(t))
            {
                return false;
            }

            set.Add(t);
        }

        // The SortedSet removes duplicates and orders ordinally, e.g. ["2024", " 2023", "2024"]
        // yields ["2023", "2024"].
        years = set.ToArray();
        return true;
    }

    private static bool IsPlainLocalPath(string path)
    {
        if (!DriveRootRegex.IsMatch(path))
        {
            return false;
        }

        // The search starts at index 2, so the drive colon itself is allowed while any later colon
        // is not.
        if (path.IndexOf(':', 2) >= 0 || path.IndexOfAny(new[] { '"', '*', '?', '<', '>', '|', '\0', '\r', '\n' }) >= 0)
        {
            return false;
        }

        string full;
        try
        {
            full = Path.GetFullPath(path);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return false;
        }

        // Equality with GetFullPath rejects any path that normalization would change. For example,
        // C:\a\..\b.msi becomes C:\b.msi and fails, as do paths with forward slashes or doubled
        // separators.
        return string.Equals(full, path, StringComparison.OrdinalIgnoreCase);
    }

    private static bool EndsWithSegments(string directory, params string[] segments)
    {
        // Empty entries are dropped, so a trailing separator does not add a part.
        var parts = directory.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
        // The +1 requires a folder in front of the segments, e.g. "C:\Lormetra\Updater\jobs" splits
        // into 4 parts.
        if (parts.Length < segments.Length + 1)
        {
            return false;
        }

        for (var i = 0; i < segments.Length; i++)
        {
            // Compares the last segments.Length parts in order, ignoring case.
            if (!string.Equals(parts[parts.Length - segments.Length + i], segments[i], StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        return true;
    }

    private static bool PathsEqual(string a, string b)
    {
        // Both sides go through GetFullPath, so a relative extra root is resolved against the
        // current directory before comparison.
        return string.Equals(
            Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar),
            Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar),
            StringComparison.OrdinalIgnoreCase);
    }
}
