/*
 * Sets a new length on segments of a unique profile definition and returns how many it wrote. It
 * changes either one segment or the group of siblings that match a given source length and the
 * segment's label and color. Each written segment is then unlinked against the definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Segments;
using Contracts;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;
using Serilog;

namespace Factories;

/// <summary>
/// Changes the length of a unique segment, optionally together with every sibling of the same length and color.
/// </summary>
public sealed class SegmentLengthHandler : ISegmentPlacer
{
    /// <summary>
    /// Lengths that differ by less than 1e-9 feet count as equal, so 10.0 and 10.0000000001 match.
    /// </summary>
    private const double ToleranceFeet = 1e-9;
    private readonly IItemRepository _segments;
    private readonly IMarkerRepository _definitions;
    private readonly ISegmentLinkStore _renderer;
    private readonly ILogger _logger;

    public SegmentLengthHandler(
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
    /// Owners that are not unique throw. With applyToGroup false, only this segment changes.
    /// Otherwise siblings must match groupSourceLengthFeet rather than this segment's own length,
    /// must match this segment's label (ordinal comparison) and must match its RGB color. The
    /// segment itself is included only if it passes the same tests. An empty match falls back to
    /// this segment, so a call that does not throw writes at least one segment.
    /// </summary>
    public int PlaceSegment(Guid segmentId, double targetLengthFeet, double groupSourceLengthFeet, bool applyToGroup = true)
    {
        Segment2 segment = _segments.Get(segmentId) ??
                           throw new InvalidOperationException(string.Format(StringTable.CachedString850(), segmentId));
        SegmentProfile definition = _definitions.Get(segment.OwnerId()) ??
                                    throw new InvalidOperationException(string.Format(StringTable.CachedString832(), segment.OwnerId()));

        if (definition.Sharing() != InstanceMode.Unique)
        {
            throw new InvalidOperationException(StringTable.CachedString854());
        }

        List<Segment2> targets;
        if (!applyToGroup)
        {
            targets = new List<Segment2>(1) { segment };
        }
        else
        {
            string sourceRal = LabelResolver.ResolveLabel(segment, definition);
            SegmentColor sourceColor = ColorResolver.ResolveSegmentColor(segment, definition);
            targets = _segments.GetAll()
                .Where(x => x.OwnerId() == definition.Id())
                .Where(x => NearlyEqual(LengthResolver.ResolveLength(x, definition), groupSourceLengthFeet))
                .Where(x => string.Equals(LabelResolver.ResolveLabel(x, definition), sourceRal, StringComparison.Ordinal))
                .Where(x => ColorEquals(ColorResolver.ResolveSegmentColor(x, definition), sourceColor))
                .ToList();
            if (targets.Count == 0)
            {
                targets = new List<Segment2>(1) { segment };
            }
        }

        int processedCount = 0;
        foreach (Segment2 target in targets)
        {
            Segment2 updated = target.WithLength(targetLengthFeet);
            _segments.Update(updated);
            _renderer.Unlink(updated, definition);
            processedCount++;
        }

        _logger.Information(StringTable.CachedString855(), targetLengthFeet, processedCount, definition.Mark(), applyToGroup);
        return processedCount;
    }

    private static bool NearlyEqual(double left, double right)
    {
        return Math.Abs(left - right) < ToleranceFeet;
    }

    /// <summary>
    /// Compares only R, G and B, so no other member of SegmentColor affects grouping.
    /// </summary>
    private static bool ColorEquals(SegmentColor left, SegmentColor right)
    {
        return left.R == right.R && left.G == right.G && left.B == right.B;
    }
}
