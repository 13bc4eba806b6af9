namespace Lormetra.Mcp.Adapter.Timeline;

/// <summary>
/// The limits of the local timeline logs: how many sessions are kept and how long their
/// files live. Pure data, so the sort and the expiry rule can be tested with invented dates.
/// </summary>
/// <param name="MaxSessions">How many sessions are kept, including a running one.</param>
/// <param name="MaxAge">How long a session's files live, measured from its last change.</param>
internal sealed record TimelineLimits(int MaxSessions, TimeSpan MaxAge) {
    /// <summary>The normal limits: the last 20 sessions, thirty days each.</summary>
    public static TimelineLimits Default { get; } = new(
        MaxSessions: 20,
        MaxAge: TimeSpan.FromDays(30));
}
