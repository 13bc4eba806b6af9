namespace Lormetra.Mcp.Adapter.Diagnostics;

/// <summary>
/// Named bounds for the health check. The <see cref="Default"/> limits use a 2-second
/// main-thread bound, a 30-minute keep window and at most 5 dialog titles.
/// </summary>
internal sealed record HealthLimits(
    TimeSpan MainThreadTimeout,
    TimeSpan GoneKeep,
    int MaxDialogTitles)
{
    /// <summary>
    /// Built once and shared; records are immutable, so callers wanting other bounds use a
    /// with-expression rather than changing this instance.
    /// </summary>
    public static HealthLimits Default { get; } = new(
        MainThreadTimeout: TimeSpan.FromSeconds(2),
        GoneKeep: TimeSpan.FromMinutes(30),
        MaxDialogTitles: 5);
}
