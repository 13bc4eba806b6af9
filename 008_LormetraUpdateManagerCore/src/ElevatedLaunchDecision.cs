namespace Lormetra.UpdateManager.Core;

/// <summary>How the elevated child process should continue.</summary>
public enum ElevatedLaunchDecision
{
    /// <summary>
    /// The process is not elevated, so it must not perform the install.
    /// </summary>
    NotElevated,
    UntrustedLocation,
    /// <summary>
    /// The executable should be copied to a protected location and restarted from there.
    /// </summary>
    RelaunchFromProtectedCopy,
    RunHere,
}
