namespace Lormetra.Updater
{
    /// <summary>
    /// Outcome of one <see cref="UpdateChecker.CheckAsync"/> run.
    /// </summary>
    public sealed class UpdateCheckResult
    {
        /// <summary>Creates a result with the given status, optional failure
        /// detail, optional notice, and notify flag.</summary>
        public UpdateCheckResult(
            UpdateCheckStatus status,
            UpdateCheckFailure failure = UpdateCheckFailure.None,
            UpdateNotice? notice = null,
            bool shouldNotify = false)
        {
            // No consistency is enforced between these values. Callers pair Failed with a failure
            // reason and UpdateAvailable with a notice.
            Status = status;
            Failure = failure;
            Notice = notice;
            ShouldNotify = shouldNotify;
        }

        /// <summary>What happened during the check.</summary>
        public UpdateCheckStatus Status { get; }

        /// <summary>Failure detail when <see cref="Status"/> is
        /// <see cref="UpdateCheckStatus.Failed"/>; otherwise
        /// <see cref="UpdateCheckFailure.None"/>.</summary>
        public UpdateCheckFailure Failure { get; }

        /// <summary>The newer release, when
        /// <see cref="Status"/> is <see cref="UpdateCheckStatus.UpdateAvailable"/>.</summary>
        public UpdateNotice? Notice { get; }

        /// <summary>
        /// Whether the caller should actually show a prompt for
        /// <see cref="Notice"/>.
        /// </summary>
        /// <remarks>
        /// A discovered update is rediscovered on later runs until the installed
        /// version changes, but a prompt is not re-shown for the same offer. This
        /// flag carries that decision: <c>false</c> means the offer is already known
        /// and has been surfaced before — leave the existing surface (ribbon/document
        /// notice) in place and do not interrupt the user again. <c>true</c> means
        /// this is the first time this exact version has been offered, or the offer
        /// is mandatory, so it is safe to prompt.
        /// </remarks>
        public bool ShouldNotify { get; }
    }
}
