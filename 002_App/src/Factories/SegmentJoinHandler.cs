/*
 * Moves a segment from its current profile definition to a target one, or stops and reports that
 * the move would replace the segment so that a caller can confirm it. Snapshot does the checks
 * and, when they allow it, the move. Record calls Snapshot and treats a pending confirmation as an
 * error. A move remaps the segment, applies the target length and then the target appearance,
 * writes the result and unlinks it against the target definition.
 */
using System;
using App.Segments;
using Contracts;
using Model;
using Resources;
using Serilog;

namespace Factories;

/// <summary>
/// Moves a segment to another profile definition, or reports the replacement when the move must be confirmed first.
/// </summary>
public sealed class SegmentJoinHandler : ISegmentSnapshots
{
    private readonly IItemRepository _segments;
    private readonly IMarkerRepository _definitions;
    private readonly ISegmentLinkStore _renderer;
    private readonly ILogger _logger;

    public SegmentJoinHandler(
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

    /// <summary>
    /// The key's first id names the segment and its second id names the target definition; each of
    /// the three lookups throws when its item is missing. A segment already owned by the target
    /// returns Empty with no write. When CanReplace holds and the key's flag is false, nothing is
    /// written; the result carries the target definition and the segment's length as resolved under
    /// its source definition. With the flag set, or when CanReplace is false, the move runs at once
    /// and Empty is returned.
    /// </summary>
    public Optional Snapshot(ScopedKey key)
    {
        if (key == null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        Segment2 segment = _segments.Get(key.GetFirstId()) ??
                           throw new InvalidOperationException(string.Format(StringTable.CachedString850(), key.GetFirstId()));
        SegmentProfile sourceDefinition = _definitions.Get(segment.OwnerId()) ??
                                          throw new InvalidOperationException(string.Format(StringTable.CachedString832(), segment.OwnerId()));
        SegmentProfile targetDefinition = _definitions.Get(key.GetSecondId()) ??
                                          throw new InvalidOperationException(string.Format(StringTable.CachedString832(), key.GetSecondId()));

        if (segment.OwnerId() == targetDefinition.Id())
        {
            return Optional.Empty();
        }

        if (SegmentMatching.CanReplace(segment, sourceDefinition, targetDefinition) && !key.GetFlag())
        {
            double sourceLength = LengthResolver.ResolveLength(segment, sourceDefinition);
            return Optional.Create(targetDefinition, sourceLength);
        }

        Reassign(segment, sourceDefinition, targetDefinition);
        return Optional.Empty();
    }

    /// <summary>
    /// Empty means either no change or a finished move, so any value means confirmation was still
    /// needed. That case is raised as an InvalidOperationException.
    /// </summary>
    public void Record(ScopedKey key)
    {
        Optional result = Snapshot(key);
        if (result.HasValue())
        {
            throw new InvalidOperationException(StringTable.CachedString863());
        }
    }

    /// <summary>
    /// The nested calls run in order: remapping first, then length, then appearance. Each step gets
    /// both the source and the target definition.
    /// </summary>
    private void Reassign(Segment2 segment, SegmentProfile sourceDefinition, SegmentProfile targetDefinition)
    {
        Segment2 moved = SegmentSplitter.ApplyTargetAppearance(
            SegmentSplitter.ApplyTargetLength(
                SegmentMatching.RemapSegment(segment, sourceDefinition, targetDefinition),
                sourceDefinition,
                targetDefinition),
            sourceDefinition,
            targetDefinition);
        _segments.Update(moved);
        _renderer.Unlink(moved, targetDefinition);
        _logger.Information(StringTable.CachedString864(), segment.Id(), sourceDefinition.Mark(), targetDefinition.Mark());
    }
}
