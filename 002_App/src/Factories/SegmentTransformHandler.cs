/*
 * Runs a segment transform on each id in a list, writes each result and unlinks it against its
 * owning definition. Each public method null-checks the list, then calls Apply once per id in
 * order, passing its own transform and operation text. Duplicate ids are transformed again, and an
 * empty list does nothing.
 */
using System;
using System.Collections.Generic;
using App.Segments;
using Contracts;
using Model;
using Resources;
using Serilog;

namespace Factories;

/// <summary>
/// Applies a geometric transformation (reverse, align, inset, taper) to each of the given segments.
/// </summary>
public sealed class SegmentTransformHandler : ISegmentSelectionBatch
{
    private readonly IItemRepository _segments;
    private readonly IMarkerRepository _definitions;
    private readonly ISegmentLinkStore _renderer;
    private readonly ILogger _logger;

    public SegmentTransformHandler(
        IItemRepository segments,
        IMarkerRepository definitions,
        ISegmentLinkStore renderer,
        ILogger logger)
    {
        _segments = segments ?? throw new ArgumentNullException(nameof(segments));
        _definitions = definitions ?? throw new ArgumentNullException(nameof(definitions));
        _renderer = renderer ?? throw new ArgumentNullException(nameof(renderer));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void Select(IReadOnlyList<Guid> segmentIds)
    {
        if (segmentIds == null)
        {
            throw new ArgumentNullException(nameof(segmentIds));
        }

        foreach (Guid segmentId in segmentIds)
        {
            // The operation text from the string table only labels the log entry; it does not
            // choose the behavior.
            Apply(segmentId, SegmentReverser.ReverseSegment, StringTable.CachedString856());
        }
    }

    public void Deselect(IReadOnlyList<Guid> segmentIds)
    {
        if (segmentIds == null)
        {
            throw new ArgumentNullException(nameof(segmentIds));
        }

        foreach (Guid segmentId in segmentIds)
        {
            Apply(segmentId, FrameOrienter.AlignSegment, StringTable.CachedString857());
        }
    }

    public void Move(IReadOnlyList<Guid> segmentIds, double overlapFeet)
    {
        if (segmentIds == null)
        {
            throw new ArgumentNullException(nameof(segmentIds));
        }

        foreach (Guid segmentId in segmentIds)
        {
            // The lambda captures overlapFeet and passes the same value to WithInset for every
            // segment; MoveAll does the same with sideOffsetFeet and WithTaper.
            Apply(segmentId, segment => segment.WithInset(overlapFeet), StringTable.CachedString858());
        }
    }

    public void MoveAll(IReadOnlyList<Guid> segmentIds, double sideOffsetFeet)
    {
        if (segmentIds == null)
        {
            throw new ArgumentNullException(nameof(segmentIds));
        }

        foreach (Guid segmentId in segmentIds)
        {
            Apply(segmentId, segment => segment.WithTaper(sideOffsetFeet), StringTable.CachedString859());
        }
    }

    /// <summary>
    /// Unlike the other handlers, a missing segment or owning definition is logged as a warning and
    /// skipped rather than thrown, so the remaining ids still run. Each segment is written before
    /// the next id is read. If a transform throws, segments already processed stay written.
    /// </summary>
    private void Apply(Guid segmentId, Func<Segment2, Segment2> transform, string operation)
    {
        Segment2 segment = _segments.Get(segmentId);
        if (segment == null)
        {
            _logger.Warning(StringTable.CachedString860(), segmentId);
            return;
        }

        SegmentProfile definition = _definitions.Get(segment.OwnerId());
        if (definition == null)
        {
            _logger.Warning(StringTable.CachedString861(), segment.OwnerId(), segmentId);
            return;
        }

        Segment2 updated = transform(segment);
        _segments.Update(updated);
        _renderer.Unlink(updated, definition);
        _logger.Information(StringTable.CachedString862(), segmentId, operation);
    }
}
