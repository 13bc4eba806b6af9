/*
 * Holds a request to move one segment instance, by id, to another definition, and rejects empty
 * ids when it is built. The confirmation flag starts false. WithConfirmation copies the request
 * with the flag set, so the same pair of ids can be sent again with confirmation.
 */
using System;

namespace Lormetra.Segments.Core.Abstractions
{
    /// <summary>
    /// Requests conversion of an existing segment instance to another item-family type.
    /// </summary>
    public sealed class SegmentInstanceTypeChangeRequest
    {
        public SegmentInstanceTypeChangeRequest(Guid segmentId, Guid targetDefinitionId, bool confirmLengthAdjustment = false)
        {
            if (segmentId == Guid.Empty) throw new ArgumentException(Metadata.Norwegian.SegmentIdMustNotBeEmpty, nameof(segmentId));
            if (targetDefinitionId == Guid.Empty) throw new ArgumentException(Metadata.Norwegian.TargetDefinitionIdMustNotBeEmpty, nameof(targetDefinitionId));

            SegmentId = segmentId;
            TargetDefinitionId = targetDefinitionId;
            ConfirmLengthAdjustment = confirmLengthAdjustment;
        }

        public Guid SegmentId { get; }

        public Guid TargetDefinitionId { get; }

        public bool ConfirmLengthAdjustment { get; }

        /// <summary>
        /// Keeps both ids and only sets the flag. Calling it on an already confirmed request gives
        /// an equal copy.
        /// </summary>
        public SegmentInstanceTypeChangeRequest WithConfirmation() =>
            new(SegmentId, TargetDefinitionId, confirmLengthAdjustment: true);
    }
}
