namespace Lormetra.UpdateManager.Core;

/// <summary>Decision state for one plugin after comparing local installs to a manifest.</summary>
public enum PluginEvaluationStatus
{
    UpdateAvailable,
    UpToDate,
    /// <summary>
    /// The user chose to skip this version; mandatory updates cannot be skipped.
    /// </summary>
    SkippedByUser,
    NoCompatibleRelease,
    /// <summary>
    /// Installs from the app store are left to that channel's updater.
    /// </summary>
    ManagedByAppStore,
    Failed,
    Disabled,
    /// <summary>
    /// Found, but with no host-year slot or no readable version to compare.
    /// </summary>
    NotInstalled,
}
