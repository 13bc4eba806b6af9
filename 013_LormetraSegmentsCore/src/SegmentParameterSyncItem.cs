using System;

namespace Lormetra.Segments.Core;

/// <summary>
/// One deferred parameter-sync unit for an element in a document.
/// DocumentKey identifies the document; DefinitionId is the segment definition's id.
/// SegmentId identifies the placed segment.
/// </summary>
public sealed record SegmentParameterSyncItem(
    string DocumentKey,
    long ElementId,
    Guid SegmentId,
    Guid DefinitionId,
    SegmentParameterValues Values);
