using System;
using Model;

namespace App.Segments
{
    /// <summary>
    /// Describes the document context of a queued operation.
    /// </summary>
    public sealed record DocumentContext(
        long Sequence,
        Guid ClientId,
        Guid OperationId,
        SegmentSpec Scope,
        SegmentCondition Target,
        SegmentProfile DocumentKey,
        Segment2 Identity);
}
