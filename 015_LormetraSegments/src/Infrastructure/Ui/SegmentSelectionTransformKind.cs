/*
 * Outcomes of a transform enqueue, and the selection transform kinds, where None = 0 is the
 * default.
 */
namespace Lormetra.Segments.Infrastructure.Ui;

public enum SegmentSelectionTransformEnqueueResult
{
    Enqueued,
    RejectedQueueFull,
}

public enum SegmentSelectionTransformKind
{
    None = 0,
    MirrorWidth,
    RotateQuarterTurnClockwise,
}
