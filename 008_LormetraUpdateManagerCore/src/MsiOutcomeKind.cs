namespace Lormetra.UpdateManager.Core;

/// <summary>Normalized outcome of an msiexec child process.</summary>
public enum MsiOutcomeKind
{
    Success,
    SuccessRebootRequired,
    /// <summary>
    /// Windows is already restarting, unlike SuccessRebootRequired.
    /// </summary>
    SuccessRebootInitiated,
    CancelledByUser,
    /// <summary>
    /// Another setup holds the Windows Installer lock; shown as code 1618.
    /// </summary>
    AnotherInstallInProgress,
    Failed,
}
