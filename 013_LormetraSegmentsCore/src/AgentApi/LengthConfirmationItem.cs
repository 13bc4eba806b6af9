using System;

namespace Lormetra.Segments.Core.AgentApi;

/// <summary>
/// Per-segment record of a mark change with old and new display lengths.
/// </summary>
public sealed record LengthConfirmationItem(Guid SegmentId, string CurrentMark, string TargetMark, double OldLengthDisplay, double NewLengthDisplay);
