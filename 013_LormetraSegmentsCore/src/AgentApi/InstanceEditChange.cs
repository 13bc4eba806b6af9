using System;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.AgentApi;

/// <summary>
/// One instance's resolved change: the before/after length and SegmentColor
/// an update would produce. <see cref="LengthChanged"/> and
/// <see cref="PaintChanged"/> flag which properties actually differ.
/// </summary>
public sealed record InstanceEditChange(
    Guid SegmentId,
    string Mark,
    bool LengthChanged,
    double OldLengthFeet,
    double NewLengthFeet,
    bool PaintChanged,
    string OldRalCode,
    string NewRalCode,
    SegmentColor OldColor,
    SegmentColor NewColor);
