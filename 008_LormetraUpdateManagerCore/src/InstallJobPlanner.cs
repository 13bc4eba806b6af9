/*
 * Turns prepared MSI packages into an InstallJob, saves it as indented JSON, reads it back under a
 * size cap, and re-checks each item on disk just before msiexec runs. CreateJob checks every
 * package and dry-runs MsiArgumentBuilder, so bad input throws before WriteJobFile is ever
 * reached. TryLoadJobFile turns expected read and parse failures into false rather than throwing.
 * VerifyJobItemBeforeInstall recomputes the file hash with PackageDownloader.TryComputeFileSha256
 * and then checks the signature, so a package replaced after planning is caught at launch time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.Json;
using Lormetra.Updater;

namespace Lormetra.UpdateManager.Core;

public static class InstallJobPlanner
{
    /// <summary>Maximum <c>install-job-*.json</c> size accepted when loading a job file.</summary>
    public const int MaxJobFileBytes = 64 * 1024;

    /// <summary>Default Program Files root; when Agent Mode is not on disk, we pass <c>LORMETRA_AGENT_MODE=0</c>.</summary>
    public static bool IsAgentModeInstalled(string? programFiles64 = null)
    {
        // A blank argument falls back to this process's Program Files folder. The result only
        // reports whether the adapter executable exists there, and it feeds the agentModePresent
        // flag used by CreateJob and MsiArgumentBuilder.
        var pf = string.IsNullOrWhiteSpace(programFiles64)
            ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
            : programFiles64!;
        return System.IO.File.Exists(Path.Combine(pf, "Lormetra", "Mcp", "Lormetra.Mcp.Adapter.exe"));
    }

    public static InstallJob CreateJob(
        IReadOnlyList<PreparedInstallPackage> packages,
        string logsDirectory,
        bool agentModePresent)
    {
        // Fails fast on null or empty input, so no job with zero items is produced; TryLoadJobFile
        // would reject such a job anyway.
        if (packages == null || packages.Count == 0)
        {
            throw new ArgumentException("At least one package is required.", nameof(packages));
        }

        if (string.IsNullOrWhiteSpace(logsDirectory))
        {
            throw new ArgumentException("Logs directory is required.", nameof(logsDirectory));
        }

        // One UTC stamp per job gives all items matching log names, e.g.
        // "Lormetra.Segments-20240101-120000.log".
        var stamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss");
        var items = new List<InstallJobItem>(packages.Count);
        // Packages are checked in order and the first bad one throws, so the caller never receives
        // a partial job.
        foreach (var p in packages)
        {
            if (!ManifestLocation.IsValidPluginName(p.PluginName))
            {
                throw new ArgumentException("Invalid plugin name '" + p.PluginName + "'.", nameof(packages));
            }

            if (!Sha256Hex.TryNormalize(p.Sha256, out var sha))
            {
                throw new ArgumentException("Invalid SHA-256 for '" + p.PluginName + "'.", nameof(packages));
            }

            var log = Path.Combine(logsDirectory, p.PluginName + "-" + stamp + ".log");
            // Validate MSI argument construction for this package before job JSON is written.
            MsiArgumentBuilder.BuildInstallArguments(p.MsiPath, log, p.TargetRevitYears, agentModePresent);
            // Years are trimmed, de-duplicated and sorted ordinally, e.g. [" 2024", "2023",
            // "2024"] becomes ["2023", "2024"]. The supported-year list itself is enforced by
            // InstallJobValidator, not here.
            items.Add(new InstallJobItem
            {
                PluginName = p.PluginName,
                TargetVersion = p.TargetVersion,
                MsiPath = Path.GetFullPath(p.MsiPath),
                ExpectedSha256 = sha,
                LogPath = log,
                TargetRevitYears = p.TargetRevitYears.Select(y => y.Trim()).Distinct(StringComparer.Ordinal)
                    .OrderBy(y => y, StringComparer.Ordinal)
                    .ToArray(),
            });
        }

        var job = new InstallJob
        {
            CreatedUtc = DateTime.UtcNow,
            AgentModePresent = agentModePresent,
            Items = items,
        };
        return job;
    }

    public static void WriteJobFile(InstallJob job, string jobFilePath)
    {
        // A bare file name has no directory part; the file then goes to the current directory and
        // no folder is created.
        var dir = Path.GetDirectoryName(jobFilePath);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir!);
        }

        var json = JsonSerializer.Serialize(job, new JsonSerializerOptions { WriteIndented = true });
        // Overwrites any existing file, and the UTF-8 text is written without a byte-order mark.
        System.IO.File.WriteAllText(jobFilePath, json, new UTF8Encoding(false));
    }

    public static bool TryLoadJobFile(string jobFilePath, [NotNullWhen(true)] out InstallJob? job)
    {
        job = null;
        if (string.IsNullOrWhiteSpace(jobFilePath) || !System.IO.File.Exists(jobFilePath))
        {
            return false;
        }

        try
        {
            var info = new FileInfo(jobFilePath);
            // The size is checked before reading, so a file above 64 KiB is refused without being
            // loaded.
            if (info.Length > MaxJobFileBytes)
            {
                return false;
            }

            var json = System.IO.File.ReadAllText(jobFilePath, Encoding.UTF8);
            job = JsonSerializer.Deserialize<InstallJob>(json);
            // A file that parses to a job with no items counts as a failure, although job is then
            // left non-null.
            return job != null && job.Items.Count > 0;
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException or SecurityException)
        {
            return false;
        }
    }

    /// <summary>
    /// Re-checks a job item immediately before launch: file exists, SHA-256 and Authenticode match the job.
    /// </summary>
    public static PreInstallVerificationStatus VerifyJobItemBeforeInstall(
        InstallJobItem item,
        Func<string, AuthenticodeResult>? authVerifier = null)
    {
        if (item == null || string.IsNullOrWhiteSpace(item.MsiPath) || !System.IO.File.Exists(item.MsiPath))
        {
            return PreInstallVerificationStatus.FileMissing;
        }

        // An expected hash that cannot be normalized is reported as a mismatch rather than as a
        // separate status.
        if (!Sha256Hex.TryNormalize(item.ExpectedSha256, out var expected))
        {
            return PreInstallVerificationStatus.Sha256Mismatch;
        }

        // Hashes the file as it is now, which catches a package replaced after the job was
        // planned. A null result for an unreadable file also counts as a mismatch.
        var actual = PackageDownloader.TryComputeFileSha256(item.MsiPath);
        if (actual == null || !string.Equals(actual, expected, StringComparison.Ordinal))
        {
            return PreInstallVerificationStatus.Sha256Mismatch;
        }

        // A caller-supplied verifier replaces the built-in check; otherwise
        // AuthenticodeVerifier.Verify runs with the fixed constant as its second argument.
        var verify = authVerifier ?? (path => AuthenticodeVerifier.Verify(path, "9CBFCB0A32DFD5D2FA7DABFC20AF04C5A2824533"));
        var auth = verify(item.MsiPath);
        return !auth.IsValid ? PreInstallVerificationStatus.SignatureInvalid : PreInstallVerificationStatus.Valid;
    }
}
