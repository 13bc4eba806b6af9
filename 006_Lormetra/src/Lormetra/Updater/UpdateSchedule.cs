using System;

namespace Lormetra.Updater
{
    /// <summary>
    /// Decides whether an update check is due, given persisted
    /// <see cref="UpdateState"/> and two independent intervals: a normal
    /// success interval and a shorter retry interval after a failed attempt.
    /// </summary>
    public static class UpdateSchedule
    {
        /// <summary>
        /// A check runs only when both the last success is at least
        /// <paramref name="checkInterval"/> old and the last attempt is at least
        /// <paramref name="retryInterval"/> old. Any attempt — success or
        /// failure — records an attempt time, so "last attempt too recent" blocks
        /// a retry even when the last success is older than the check interval.
        ///
        /// A never-set timestamp counts as "not recent"; a timestamp in the
        /// future (clock skew) makes the check due immediately rather than
        /// suppressing it for an arbitrary amount of time.
        /// </summary>
        public static bool IsDue(UpdateState state, DateTime utcNow, TimeSpan checkInterval, TimeSpan retryInterval)
        {
            // Both conditions must hold. With the defaults (24h and 6h), a failure 2 hours ago
            // blocks a check even if the last success was 3 days ago.
            return IsOlderThan(state.LastCheckUtc, utcNow, checkInterval)
                && IsOlderThan(state.LastAttemptUtc, utcNow, retryInterval);
        }

        private static bool IsOlderThan(DateTime? moment, DateTime utcNow, TimeSpan interval)
        {
            // A null timestamp never blocks, so fresh state makes a check due at once.
            if (moment is null)
                return true;

            TimeSpan elapsed = utcNow - moment.Value;
            // A negative elapsed time means the stored time is in the future, and it counts as
            // due. An interval of zero or less is always due.
            return elapsed < TimeSpan.Zero || elapsed >= interval;
        }
    }
}
