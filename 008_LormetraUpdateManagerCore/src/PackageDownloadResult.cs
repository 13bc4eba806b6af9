/*
 * Carries download progress, with TotalBytes null when the size is unknown, and the final status,
 * file path and cache flag of one download.
 */
namespace Lormetra.UpdateManager.Core;

public readonly struct PackageDownloadProgress
{
    public PackageDownloadProgress(long bytesReceived, long? totalBytes)
    {
        BytesReceived = bytesReceived;
        TotalBytes = totalBytes;
    }

    public long BytesReceived { get; }

    public long? TotalBytes { get; }
}

public sealed class PackageDownloadResult
{
    public PackageDownloadResult(PackageDownloadStatus status, string? filePath = null, bool fromCache = false)
    {
        Status = status;
        FilePath = filePath;
        FromCache = fromCache;
    }

    public PackageDownloadStatus Status { get; }

    /// <summary>
    /// PackageDownloader sets this only on Success; every failure path leaves it null.
    /// </summary>
    public string? FilePath { get; }

    public bool FromCache { get; }
}
