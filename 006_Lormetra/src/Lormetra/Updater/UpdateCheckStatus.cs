namespace Lormetra.Updater
{
    /// <summary>
    /// What happened during one <see cref="UpdateChecker.CheckAsync"/> run.
    /// </summary>
    public enum UpdateCheckStatus
    {
        /// <summary>Checks are switched off by options or environment.</summary>
        Disabled = 0,

        /// <summary>The options were missing or could not be used.</summary>
        InvalidOptions = 1,

        /// <summary>The schedule says no check is due yet.</summary>
        NotDue = 2,

        /// <summary>The check failed; see <see cref="UpdateCheckResult.Failure"/>.</summary>
        Failed = 3,

        /// <summary>The check was cancelled by the caller.</summary>
        Cancelled = 4,

        /// <summary>No newer compatible release exists.</summary>
        UpToDate = 5,

        /// <summary>A newer compatible release is offered.</summary>
        UpdateAvailable = 6,

        /// <summary>A newer release exists but the user skipped it.</summary>
        SkippedByUser = 7,

        /// <summary>No release in the manifest is compatible with the host.</summary>
        NoCompatibleRelease = 8,
    }
}
