namespace Lormetra.UpdateManager.Core;

/// <summary>Download attempt outcome without forcing callers to parse messages.</summary>
public enum PackageDownloadStatus
{
    Success,
    /// <summary>
    /// A package without a checksum is never downloaded automatically; users get a browser download
    /// instead.
    /// </summary>
    MissingSha256,
    InvalidUrl,
    InvalidFileName,
    HttpError,
    NoNetwork,
    Timeout,
    TooLarge,
    /// <summary>
    /// The downloaded bytes do not match the checksum in the manifest.
    /// </summary>
    Sha256Mismatch,
    StorageError,
    Cancelled,
}
