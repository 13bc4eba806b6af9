/*
 * Creates one placed segment from a creation request. It looks up the definition by id and lets
 * SegmentPlacementResolver settle the placement, calling back into ResolveSnapRequest with the
 * definition, host anchors and snap context. It then builds the segment through the factory,
 * renders it, stores it and logs it. The collaborators are fixed at construction and shared by
 * every call.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core;
using Lormetra.Segments.Domain;
using Serilog;

namespace Lormetra.Segments.Application.Services;

public sealed partial class SegmentCreationService : ISegmentCreationService
{
    private readonly ISegmentFactory _factory;
    private readonly ISegmentSnapper _snapper;
    private readonly ISegmentRenderer _renderer;
    private readonly ISegmentRepository _repository;
    private readonly ISegmentDefinitionRepository _definitions;
    private readonly ILogger _logger;

    public SegmentCreationService(
        ISegmentFactory factory,
        ISegmentSnapper snapper,
        ISegmentRenderer renderer,
        ISegmentRepository repository,
        ISegmentDefinitionRepository definitions,
        ILogger logger)
    {
        _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        _snapper = snapper ?? throw new ArgumentNullException(nameof(snapper));
        _renderer = renderer ?? throw new ArgumentNullException(nameof(renderer));
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _definitions = definitions ?? throw new ArgumentNullException(nameof(definitions));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public Segment Create(
        SegmentCreationRequest request,
        IReadOnlyList<SegmentSnapAnchor>? hostAnchors = null,
        bool placementAlreadySnapped = false,
        SnapPlacementContext? snapContext = null)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));

        // An unknown DefinitionId stops creation here with InvalidOperationException, before any
        // placement, rendering or saving happens.
        var definition = _definitions.FindById(request.DefinitionId)
            ?? throw new InvalidOperationException(
                $"No segment definition loaded with id {request.DefinitionId}.");

        var resolved = SegmentPlacementResolver.Resolve(
            request,
            placementAlreadySnapped,
            r => ResolveSnapRequest(r, definition, hostAnchors, snapContext));
        // Build, render and save run in this order, so an exception from the factory or the
        // renderer leaves nothing stored in the repository.
        var segment = _factory.Create(resolved, definition);
        _renderer.Render(segment, definition);
        _repository.Save(segment);

        _logger.Information(
            "SegmentCreationService: created segment {SegmentId} for definition {Mark}",
            segment.Id, definition.Mark);

        return segment;
    }

    private static IReadOnlyList<SegmentSnapAnchor> MergeAnchors(
        IReadOnlyList<SegmentSnapAnchor>? hostAnchors,
        IReadOnlyList<SegmentSnapAnchor> anchors)
    {
        // With no host anchors the caller's list is returned as is. Otherwise a new list holds the
        // host anchors first, then the given ones: 2 host anchors plus 3 own anchors give 5, with
        // the host two leading.
        if (hostAnchors == null || hostAnchors.Count == 0)
            return anchors;

        var merged = new List<SegmentSnapAnchor>(hostAnchors.Count + anchors.Count);
        merged.AddRange(hostAnchors);
        merged.AddRange(anchors);
        return merged;
    }
}
