using System;

namespace App.Segments
{

    /// <summary>
    /// Represents one queued execution request.
    /// </summary>
    public sealed record WorkItem(
        string DocumentId,
        long Version,
        Guid ClientId,
        Guid OperationId,
        SegmentSpec Scope);
}
