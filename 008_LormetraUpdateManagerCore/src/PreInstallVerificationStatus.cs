namespace Lormetra.UpdateManager.Core;

/// <summary>Re-verification before an MSI is executed (never trusts the downloader alone).</summary>
public enum PreInstallVerificationStatus
{
    /// <summary>
    /// Checked again right before msiexec, separately from the download checks.
    /// </summary>
    Valid,
    FileMissing,
    Sha256Mismatch,
    SignatureInvalid,
    /// <summary>
    /// The job file handed to the elevated child was missing or malformed.
    /// </summary>
    InvalidJob,
}
