using System;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core;

/// <summary>
/// Fully resolved parameter sync unit for one element, with the action to apply.
/// </summary>
public sealed record SegmentParameterSyncWorkUnit(
    long ElementId,
    Guid SegmentId,
    Guid DefinitionId,
    SegmentParameterValues Values,
    SegmentParameterSyncAction Action,
    SegmentDefinition? Definition,
    Segment? Segment);
