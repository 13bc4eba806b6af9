/*
 * Recolors segments of a unique profile definition and returns how many it wrote. It changes
 * either one segment or every sibling whose resolved label and color match a given source. Each
 * written segment gets the normalized target RAL code and the target color, and is unlinked
 * against the definition.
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
/// Replaces the color of a unique segment, optionally together with every sibling that shares its source color.
/// </summary>
public sealed class SegmentRecolorHandler : ISegmentColorChanger
{
    private readonly IItemRepository _segments;
    private readonly IMarkerRepository _definitions;
    private readonly ISegmentLinkStore _renderer;
    private readonly ILogger _logger;

    public SegmentRecolorHandler(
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
    /// Owners that are not unique throw. Both RAL codes are normalized first, so the source code is
    /// compared in the same form in which the target is stored. Group matching uses sourceRal and
    /// groupSourceConstructionColor as passed, not the chosen segment's own values, so that segment
    /// is included only if it matches them. When nothing matches, the change falls back to that
    /// segment alone. With applyToGroup false, only the segment is recolored and the source
    /// arguments play no part in selection.
    /// </summary>
    public int ReplaceColors(
        Guid segmentId,
        string targetRal,
        SegmentColor targetColor,
        string sourceRal,
        SegmentColor groupSourceConstructionColor,
        bool applyToGroup = true)
    {
        Segment2 segment = _segments.Get(segmentId) ??
                           throw new InvalidOperationException(string.Format(StringTable.CachedString850(), segmentId));
        SegmentProfile definition = _definitions.Get(segment.OwnerId()) ??
                                    throw new InvalidOperationException(string.Format(StringTable.CachedString832(), segment.OwnerId()));

        if (definition.Sharing() != InstanceMode.Unique)
        {
            throw new InvalidOperationException(StringTable.CachedString852());
        }

        string normalizedTargetRal = SegmentProfile.NormalizeRalCode(targetRal);
        string normalizedSourceRal = SegmentProfile.NormalizeRalCode(sourceRal);

        List<Segment2> targets;
        if (!applyToGroup)
        {
            targets = new List<Segment2>(1) { segment };
        }
        else
        {
            targets = _segments.GetAll()
                .Where(x => x.OwnerId() == definition.Id())
                .Where(x =>
                    string.Equals(LabelResolver.ResolveLabel(x, definition), normalizedSourceRal, StringComparison.Ordinal) &&
                    ColorEquals(ColorResolver.ResolveSegmentColor(x, definition), groupSourceConstructionColor))
                .ToList();
            if (targets.Count == 0)
            {
                targets = new List<Segment2>(1) { segment };
            }
        }

        int processedCount = 0;
        foreach (Segment2 target in targets)
        {
            Segment2 updated = target.WithColorAndCode(normalizedTargetRal, targetColor);
            _segments.Update(updated);
            _renderer.Unlink(updated, definition);
            processedCount++;
        }

        _logger.Information(StringTable.CachedString853(), normalizedTargetRal, processedCount, definition.Mark(), applyToGroup);
        return processedCount;
    }

    /// <summary>
    /// Matches on R, G and B alone, so no other member of SegmentColor affects grouping.
    /// </summary>
    private static bool ColorEquals(SegmentColor left, SegmentColor right)
    {
        return left.R == right.R && left.G == right.G && left.B == right.B;
    }
}
