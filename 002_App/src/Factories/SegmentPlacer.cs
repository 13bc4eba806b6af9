/*
 * Places one new segment. It looks up the segment's definition, may adjust the requested end by
 * snapping, builds the segment through the factory, links it in the link store, adds it to the
 * repository and logs it. Snapping gathers anchors from the caller and from every existing
 * segment, then filters them to candidates near the pending end and direction. It first asks the
 * Snapper; if that does not snap and a snap context exists, it projects the end onto the context's
 * edge. If neither changes the end, the request passes through unchanged.
 */
using System;
using System.Collections.Generic;
using App.Segments;
using Contracts;
using Core;
using Model;
using Resources;
using Serilog;

namespace Factories;

/// <summary>Orchestrates the domain rules and ports needed to place one new 3D segment.</summary>
public sealed class SegmentPlacer : ISegmentPlacer
{
    private readonly ISegmentFactory _factory;
    private readonly Snapper _snapper;
    private readonly ISegmentLinkStore _renderer;
    private readonly IItemRepository _repository;
    private readonly IMarkerRepository _definitions;
    private readonly ILogger _logger;

    /// <summary>
    /// Every dependency is required, and a null argument throws at construction.
    /// </summary>
    public SegmentPlacer(
        ISegmentFactory factory,
        Snapper snapper,
        ISegmentLinkStore renderer,
        IItemRepository repository,
        IMarkerRepository definitions,
        ILogger logger)
    {
        _factory = factory ?? throw new ArgumentNullException(StringTable.CachedText104());
        _snapper = snapper ?? throw new ArgumentNullException(StringTable.CachedString788());
        _renderer = renderer ?? throw new ArgumentNullException(StringTable.CachedString831());
        _repository = repository ?? throw new ArgumentNullException(StringTable.CachedText208());
        _definitions = definitions ?? throw new ArgumentNullException(StringTable.CachedText045());
        _logger = logger ?? throw new ArgumentNullException(StringTable.CachedText054());
    }

    /// <inheritdoc />
    public Segment2 Place(
        ChangedSegment request,
        IReadOnlyList<Anchor>? hostAnchors = null,
        bool skipSnapping = false,
        Segment? snapContext = null)
    {
        if (request is null)
        {
            throw new ArgumentNullException(StringTable.CachedRequestName());
        }

        // A missing definition throws before any snapping, creation or storage happens.
        var definition = _definitions.Get(request.DefinitionId)
                         ?? throw new InvalidOperationException(
                             string.Format(StringTable.CachedString832(), request.DefinitionId));
        // SnapEnd is supplied as the function applied to the request, gated by skipSnapping, and
        // it receives the definition already looked up.
        var pending = ConditionalApplier.ApplyUnless(
            request,
            skipSnapping,
            p => SnapEnd(p, definition, hostAnchors, snapContext));
        var segment = _factory.Create(pending, definition);

        // The segment is linked to its definition before it is added to the repository, the
        // reverse of the catalog's delete order, which clears the link before removal.
        _renderer.Link(segment, definition);
        _repository.Add(segment);
        _logger.Information(StringTable.CachedString833(), segment.Id, definition.Mark);

        return segment;
    }

    private ChangedSegment SnapEnd(
        ChangedSegment pending,
        SegmentProfile definition,
        IReadOnlyList<Anchor>? hostAnchors,
        Segment? snapContext)
    {
        // Existing segments are turned into anchors, with definitions resolved through the
        // repository's Get so each segment's profile is known.
        var instances = SegmentMath.BuildSegments(_repository.GetAll(), _definitions.Get);
        var anchors = AppendFamilyAnchors(hostAnchors, instances);
        // Candidates are narrowed using the pending end, its direction and the nominal profile
        // parameters, and the same filtered list drives both the snap options and the Snapper.
        var endpoint = CandidateFilter.FilterCandidates(anchors, pending.End, pending.Direction, ProfileParameters.Nominal);
        var snap = MergeOptionsResolver.ResolveMergeOptions(endpoint, snapContext);
        // The new definition's Size is passed so the snap takes the segment's own dimensions into
        // account.
        var snapOutcome = _snapper.Resolve(pending, definition.Size, endpoint, snap, snapContext);
        if (!snapOutcome.IsSnapped)
        {
            if (snapContext.HasValue)
            {
                var projected = EdgeSnapping.SnapEndToEdge(pending, snapContext.Value, endpoint, snap);
                // A projection that moves the end by 1e-9 or less, such as 0 when the end already
                // lies on the edge, counts as no change and falls through to returning the request
                // as it was.
                if (projected.End.DistanceTo(pending.End) > 1e-9)
                {
                    _logger.Information(
                        StringTable.CachedString834(),
                        pending.End,
                        projected.End,
                        endpoint.Count);
                    return projected;
                }
            }
            _logger.Information(
                StringTable.CachedString835(),
                endpoint.Count,
                pending.End);
            return pending;
        }
        _logger.Information(
            StringTable.CachedString836(),
            pending.End,
            snapOutcome.Snapped.End,
            snapOutcome.Corner);
        return snapOutcome.Snapped;
    }

    /// <summary>
    /// Host anchors come first in the merged list, so with 2 host and 5 segment anchors the hosts
    /// sit at indices 0 and 1 of a 7-item list.
    /// </summary>
    private static IReadOnlyList<Anchor> AppendFamilyAnchors(
        IReadOnlyList<Anchor>? hostAnchors,
        IReadOnlyList<Anchor> instances)
    {
        if (hostAnchors == null || hostAnchors.Count == 0)
        {
            // With no host anchors, the segment anchor list is returned as is, without copying.
            return instances;
        }
        var merged = new List<Anchor>(hostAnchors.Count + instances.Count);
        merged.AddRange(hostAnchors);
        merged.AddRange(instances);
        return merged;
    }
}
