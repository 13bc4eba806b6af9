namespace Lormetra.UpdateManager.Core;

/// <summary>Row status in the self-elevated install child window.</summary>
public enum BatchInstallItemState
{
    /// <summary>
    /// States progress roughly from top to bottom; the last four are terminal.
    /// </summary>
    Pending,
    Verifying,
    Installing,
    Succeeded,
    /// <summary>
    /// Counts as success but turns on the reboot text in the summary banner.
    /// </summary>
    SucceededRebootRequired,
    VerificationFailed,
    Cancelled,
    Failed,
}
