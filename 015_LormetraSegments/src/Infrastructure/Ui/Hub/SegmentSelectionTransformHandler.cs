/*
 * Mirrors or rotates placed segments by a quarter turn inside the host's API context. Request
 * queues an item and, when it is accepted and the queue grants a run, raises a lazily created
 * external event. The host later calls Execute, which drains the queue against the active document
 * and then calls CompleteExecution in a finally block. Transform gives each item its own
 * transaction, so a failing item is logged and rolled back without stopping the items after it.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Segments.Core.Abstractions;
using Serilog;

namespace Lormetra.Segments.Infrastructure.Ui;

/// <summary>
/// Mirrors or rotates the selected segments (the hub's Space and R keys): requests wait in a
/// <see cref="SegmentSelectionTransformQueue"/> and run on the host's next idle pass, each in its
/// own transaction.
/// </summary>
public sealed class SegmentSelectionTransformHandler : IExternalEventHandler
{
    private readonly SegmentSelectionTransformQueue _queue;
    private readonly ILogger _logger;
    private ExternalEvent _externalEvent;

    public SegmentSelectionTransformHandler(ILogger logger)
    {
        _logger = logger;
        // Items the queue rejects are only logged as warnings; Request still returns the rejection
        // result.
        _queue = new SegmentSelectionTransformQueue(onRejected: message => _logger.Warning(message));
    }

    /// <summary>Queues a transform of the segments; nothing is queued without segments.</summary>
    public SegmentSelectionTransformEnqueueResult? Request(SegmentSelectionTransformKind kind, IReadOnlyList<Guid> segmentIds)
    {
        // Returns null rather than an enqueue result, so callers can tell an empty selection apart
        // from a queue outcome.
        if (segmentIds is null || segmentIds.Count == 0)
            return null;

        var result = _queue.Enqueue(new SegmentSelectionTransformItem(kind, segmentIds));
        // The event is raised only for an accepted item when TryScheduleExecution returns true.
        if (result == SegmentSelectionTransformEnqueueResult.Enqueued && _queue.TryScheduleExecution())
        {
            _externalEvent ??= ExternalEvent.Create(this);
            // A denied raise calls CompleteExecution, releasing the run that TryScheduleExecution
            // reserved, as Execute does after a normal run.
            if (_externalEvent.Raise() == ExternalEventRequest.Denied)
                _queue.CompleteExecution();
        }

        return result;
    }

    public void Execute(UIApplication app)
    {
        try
        {
            // The document is read once per run; with no active document, items are still dequeued
            // but dropped.
            var document = app.ActiveUIDocument?.Document;
            while (_queue.TryDequeue(out var item))
            {
                if (document is not null)
                    Transform(document, item);
            }
        }
        finally
        {
            // Runs even if draining throws, pairing with the TryScheduleExecution call in Request.
            _queue.CompleteExecution();
        }
    }

    public string GetName() => "Lormetra.Segments selection transform";

    private void Transform(Document document, SegmentSelectionTransformItem item)
    {
        var edits = Host.GetService<Func<Document, ISegmentInstancePlacementEditService>>()(document);
        // The transaction name follows the kind: MirrorWidth gives "Mirror Segments", and every
        // other kind is treated as a rotation.
        using var transaction = new Transaction(document, item.Kind == SegmentSelectionTransformKind.MirrorWidth
            ? "Mirror Segments" : "Rotate Segments");
        try
        {
            transaction.Start();
            if (item.Kind == SegmentSelectionTransformKind.MirrorWidth)
                edits.MirrorWidth(item.SegmentIds);
            else
                edits.RotateQuarterTurnClockwise(item.SegmentIds);
            transaction.Commit();
        }
        catch (Exception ex)
        {
            // The uncommitted transaction rolls back on dispose.
            _logger.Error(ex, "Segment selection transform {Kind} failed.", item.Kind);
        }
    }
}
