/*
 * Wraps an msiexec exit code with its outcome kind and its success and reboot flags, and maps the
 * few codes that get special handling. Both reboot codes count as success, and both cancellation
 * codes map to the same kind. Every other code, including unrecognised ones, maps to Failed.
 */
namespace Lormetra.UpdateManager.Core;

/// <summary>
/// Classifies msiexec exit codes into Update Manager outcomes.
/// </summary>
public sealed class MsiExitOutcome
{
    public MsiExitOutcome(int exitCode, MsiOutcomeKind kind, bool isSuccess, bool rebootRequired)
    {
        ExitCode = exitCode;
        Kind = kind;
        IsSuccess = isSuccess;
        RebootRequired = rebootRequired;
    }

    public int ExitCode { get; }

    public MsiOutcomeKind Kind { get; }

    /// <summary>True when the install is considered successful (including reboot-required cases).</summary>
    public bool IsSuccess { get; }

    public bool RebootRequired { get; }
}

public static class MsiExitCodeMapper
{
    public static MsiExitOutcome Map(int exitCode)
    {
        // For example, 3010 gives SuccessRebootRequired with IsSuccess and RebootRequired both
        // true, while 1618 gives AnotherInstallInProgress and is not a success.
        return exitCode switch
        {
            0 => new MsiExitOutcome(exitCode, MsiOutcomeKind.Success, true, false),
            3010 => new MsiExitOutcome(exitCode, MsiOutcomeKind.SuccessRebootRequired, true, true),
            1641 => new MsiExitOutcome(exitCode, MsiOutcomeKind.SuccessRebootInitiated, true, true),
            1223 or 1602 => new MsiExitOutcome(exitCode, MsiOutcomeKind.CancelledByUser, false, false),
            1618 => new MsiExitOutcome(exitCode, MsiOutcomeKind.AnotherInstallInProgress, false, false),
            _ => new MsiExitOutcome(exitCode, MsiOutcomeKind.Failed, false, false),
        };
    }
}
