namespace Lormetra.Segments.Core.AgentApi;

/// <summary>
/// One changed field value with its old and new value.
/// </summary>
public sealed record TypeFieldDelta(string Field, string? OldValue, string? NewValue);
