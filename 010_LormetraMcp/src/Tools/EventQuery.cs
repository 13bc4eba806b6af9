namespace Lormetra.Mcp.Tools;

/// <summary>
/// Which of the records are asked for.
/// </summary>
/// <remarks>
/// <see cref="AfterNumber"/> is what the model carries between readings. The time is accepted on
/// its own, for a question a person asks, and never together with the number.
/// </remarks>
internal sealed record EventQuery(
    long? AfterNumber,
    DateTimeOffset? AfterTime,
    IReadOnlyCollection<string>? Kinds,
    bool Clear);
