/*
 * Writes an image path onto a profile definition or onto chosen segments, then asks the propagator
 * to spread it and returns the count the propagator reports. SaveImage finds a definition by id
 * and hands its Mark() to SaveImageFromPath, which finds the definition by trimmed name, updates
 * its stored path and propagates by name. StoreImage starts from one segment. Under a shared owner
 * it takes the name-based route; otherwise it resolves the segment's length group and passes those
 * ids to SaveImages. Paths are normalized before any comparison or write, and paths that are
 * already equal are not rewritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Segments;
using Contracts;
using Core;
using Model;
using Resources;
using Serilog;

namespace Factories;

/// <summary>
/// Assigns image paths to profile definitions and their segments and hands the change on to the propagator.
/// </summary>
public sealed class ImagePathAssignmentHandler : ISegmentImageStore
{
    private readonly IMarkerRepository _definitions;
    private readonly IItemRepository _segments;
    private readonly IImagePathPropagator _propagator;
    private readonly ILogger _logger;

    public ImagePathAssignmentHandler(
        IMarkerRepository definitions,
        IItemRepository segments,
        IImagePathPropagator propagator,
        ILogger logger)
    {
        _definitions = definitions ?? throw new ArgumentNullException(nameof(definitions));
        _segments = segments ?? throw new ArgumentNullException(nameof(segments));
        _propagator = propagator ?? throw new ArgumentNullException(nameof(propagator));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Throws when the id matches no definition. Otherwise it returns whatever SaveImageFromPath
    /// returns for the definition's Mark().
    /// </summary>
    public int SaveImage(Guid definitionId, string imagePath)
    {
        SegmentProfile definition = _definitions.Get(definitionId) ??
                                    throw new InvalidOperationException(string.Format(StringTable.CachedString832(), definitionId));
        return SaveImageFromPath(definition.Mark(), imagePath);
    }

    /// <summary>
    /// A blank or whitespace name throws before any lookup. The trimmed name is used for the
    /// lookup, the propagation and the log, so a name with surrounding spaces reaches the same
    /// definition. The lookup scans every definition from GetAll, and a name with no match throws.
    /// The definition is updated before Propagate runs, so propagation starts after the definition
    /// already holds the new path.
    /// </summary>
    public int SaveImageFromPath(string name, string imagePath)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException(StringTable.CachedString797(), nameof(name));
        }

        string trimmedName = name.Trim();
        SegmentProfile definition = ModelLookup.FindItemByName(trimmedName, _definitions.GetAll()) ??
                                    throw new InvalidOperationException(StringTable.CachedString847() + trimmedName + StringTable.CachedString848());
        string normalizedPath = FilePathValidator.NormalizePath(imagePath);
        UpdateDefinitionImage(definition, normalizedPath);
        int propagatedCount = _propagator.Propagate(trimmedName, normalizedPath);
        _logger.Information(StringTable.CachedString849(), trimmedName, propagatedCount);
        return propagatedCount;
    }

    /// <summary>
    /// Both the segment and its owning definition must exist, or an InvalidOperationException is
    /// thrown. For a shared owner the path goes to the definition by name, and the segment id plays
    /// no further part. For other modes, SharedGroupHelper picks LengthGroup targets from the
    /// owner's segments, seeded with this segment alone.
    /// </summary>
    public int StoreImage(Guid segmentId, string imagePath)
    {
        Segment2 segment = _segments.Get(segmentId) ??
                           throw new InvalidOperationException(string.Format(StringTable.CachedString850(), segmentId));
        SegmentProfile definition = _definitions.Get(segment.OwnerId()) ??
                                    throw new InvalidOperationException(string.Format(StringTable.CachedString832(), segment.OwnerId()));
        string normalizedPath = FilePathValidator.NormalizePath(imagePath);

        if (definition.Sharing() == InstanceMode.Shared)
        {
            return SaveImageFromPath(definition.Mark(), normalizedPath);
        }

        List<Segment2> siblings = _segments.GetAll()
            .Where(x => x.OwnerId() == definition.Id())
            .ToList();
        IReadOnlyList<Guid> targetIds = SharedGroupHelper.ResolveTargetIds(
            definition,
            siblings,
            SegmentScope.LengthGroup,
            new SingleValueList<Guid>(segmentId));
        return SaveImages(targetIds, normalizedPath);
    }

    /// <summary>
    /// A null list throws. An empty list returns 0 without normalizing the path or calling the
    /// propagator. A HashSet collapses duplicate ids for the write loop, and segments whose Note
    /// already equals the path are skipped. The propagator and the log still get the original list,
    /// duplicates included. The return value is the propagator's count, not the number of segments
    /// written.
    /// </summary>
    public int SaveImages(IReadOnlyList<Guid> segmentIds, string imagePath)
    {
        if (segmentIds == null)
        {
            throw new ArgumentNullException(nameof(segmentIds));
        }

        if (segmentIds.Count == 0)
        {
            return 0;
        }

        string normalizedPath = FilePathValidator.NormalizePath(imagePath);
        HashSet<Guid> selected = new HashSet<Guid>(segmentIds);
        foreach (Segment2 segment in _segments.GetAll())
        {
            if (!selected.Contains(segment.Id()))
            {
                continue;
            }

            if (FilePathValidator.PathsEqual(segment.Note, normalizedPath))
            {
                continue;
            }

            _segments.Update(segment.WithImagePath(normalizedPath));
        }

        int propagatedCount = _propagator.Propagate(segmentIds, normalizedPath);
        _logger.Information(StringTable.CachedString851(), segmentIds.Count, propagatedCount);
        return propagatedCount;
    }

    /// <summary>
    /// Returns early when Description already equals the path, so nothing is written. A non-null
    /// path goes through WithChanges with only the image argument set. A null path instead rebuilds
    /// the profile from every current property, with the image slot set to null.
    /// </summary>
    private void UpdateDefinitionImage(SegmentProfile definition, string normalizedPath)
    {
        if (FilePathValidator.PathsEqual(definition.Description, normalizedPath))
        {
            return;
        }

        SegmentProfile updated = normalizedPath != null
            ? definition.WithChanges(null, null, null, null, null, normalizedPath, null, null, null, null, null)
            : new SegmentProfile(
                definition.Id(),
                definition.Mark(),
                definition.Caption,
                definition.Kind(),
                definition.Size(),
                definition.Color(),
                definition.Transparency(),
                null,
                definition.Comment,
                definition.ScheduleGroup(),
                definition.RalCode(),
                definition.PaintColor(),
                definition.Sharing());
        _definitions.Add(updated);
    }
}
