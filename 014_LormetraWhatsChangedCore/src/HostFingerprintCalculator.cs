/*
 * Derives a key for the host model. By model kind and the data at hand, it uses the cloud path
 * with the project GUID, or the file size and write time, or the normalized local path, or else
 * the raw central path.
 */
using System;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core;

public static class HostFingerprintCalculator
{
    public static string Compute(
        WorksharingModelKind kind,
        string localPath,
        string centralOrCloudPath,
        Guid? projectGuid,
        long? fileSize = null,
        DateTime? lastWriteUtc = null)
    {
        // Cloud models ignore size and modification time, so saving them does not change their
        // key.
        if (kind is WorksharingModelKind.Cloud)
            return ComputeStable(centralOrCloudPath, projectGuid);

        // Used only when both size and write time are known; if either is missing, the path hashes
        // below are used.
        if (fileSize.HasValue && lastWriteUtc.HasValue)
            return DocumentKey.ComputeFileFingerprint(fileSize.Value, lastWriteUtc.Value, projectGuid);

        if (!string.IsNullOrWhiteSpace(localPath))
            return DocumentKey.HashString(NormalizePath(localPath));

        // Unlike the cloud key, this path is hashed without normalization; a null path hashes as
        // an empty string.
        return DocumentKey.HashString(centralOrCloudPath ?? string.Empty);
    }

    /// <summary>Нормализованный путь + GUID, без размера/mtime.</summary>
    public static string ComputeStable(string centralOrCloudPath, Guid? projectGuid)
    {
        var path = NormalizePath(centralOrCloudPath ?? string.Empty);
        // An empty GUID counts as absent, so the key is then the path followed by "|" alone.
        var guid = projectGuid is { } g && g != Guid.Empty ? g.ToString("N") : string.Empty;
        return DocumentKey.HashString(path + "|" + guid);
    }

    /// <summary>
    /// Slashes become backslashes, trailing backslashes are dropped and case is raised, so
    /// "c:/a/b/" and "C:\A\B" both yield "C:\A\B".
    /// </summary>
    private static string NormalizePath(string path)
        => path.Replace('/', '\\').TrimEnd('\\').ToUpperInvariant();
}
