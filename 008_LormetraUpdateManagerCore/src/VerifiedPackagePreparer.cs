using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lormetra.UpdateManager.Core;

/// <summary>A downloaded package is ready only when the download (with its SHA-256 check) and the signature check both passed.</summary>
public sealed class VerifiedPackageOutcome
{
    public VerifiedPackageOutcome(bool isReady, string? filePath, PackageDownloadStatus downloadStatus, AuthenticodeStatus? authenticodeStatus)
    {
        IsReady = isReady;
        FilePath = filePath;
        DownloadStatus = downloadStatus;
        AuthenticodeStatus = authenticodeStatus;
    }

    public bool IsReady { get; }

    public string? FilePath { get; }

    public PackageDownloadStatus DownloadStatus { get; }

    /// <summary>Null when the download failed and no signature was checked.</summary>
    public AuthenticodeStatus? AuthenticodeStatus { get; }
}

/// <summary>Downloads one candidate's package, then checks its signature before it may join an install job.</summary>
public static class VerifiedPackagePreparer
{
    public static async Task<VerifiedPackageOutcome> VerifyDownloadedPackageAsync(
        PluginUpdateCandidate candidate,
        Func<PluginUpdateCandidate, IProgress<PackageDownloadProgress>?, CancellationToken, Task<PackageDownloadResult>> download,
        Func<string, AuthenticodeResult> verify,
        IProgress<PackageDownloadProgress>? progress,
        CancellationToken cancellationToken)
    {
        var result = await download(candidate, progress, cancellationToken).ConfigureAwait(false);
        if (result.Status != PackageDownloadStatus.Success || string.IsNullOrWhiteSpace(result.FilePath))
        {
            return new VerifiedPackageOutcome(false, null, result.Status, null);
        }

        var auth = verify(result.FilePath!);
        return new VerifiedPackageOutcome(auth.IsValid, auth.IsValid ? result.FilePath : null, result.Status, auth.Status);
    }
}
