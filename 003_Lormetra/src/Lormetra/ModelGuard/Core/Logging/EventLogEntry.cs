/*
 * Holds one logged event; its string fields default to empty, MachineName defaults to this
 * computer's name, and the timestamp defaults to its creation time in UTC.
 */
using System;

namespace Lormetra.ModelGuard.Core.Logging;

public sealed class EventLogEntry
{
    public DateTime TimestampUtc { get; init; } = DateTime.UtcNow;
    public string UserName { get; init; } = string.Empty;
    public string MachineName { get; init; } = Environment.MachineName;
    public string PolicyId { get; init; } = string.Empty;
    public string PolicyMode { get; init; } = string.Empty;
    public string Result { get; init; } = string.Empty;
    public string Justification { get; init; } = string.Empty;
    public string Details { get; init; } = string.Empty;
}
