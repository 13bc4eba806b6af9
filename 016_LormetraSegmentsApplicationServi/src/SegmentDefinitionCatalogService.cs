/*
 * Lists, checks and deletes segment definitions alongside their placed segments. GetEntries pairs
 * each definition, ordered by mark ignoring case, with the number of stored segments that
 * reference it. IsMarkUnique tests a mark through SegmentDefinitionMarkRules, and Delete removes a
 * definition together with every placed segment of it and its drawing.
 */
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Serilog;

namespace Lormetra.Segments.Application.Services;

public sealed class SegmentDefinitionCatalogService : ISegmentDefinitionCatalogService
{
    private readonly ISegmentDefinitionRepository _definitions;
    private readonly ISegmentRepository _segments;
    private readonly ISegmentRenderer _renderer;
    private readonly ILogger _logger;

    public SegmentDefinitionCatalogService(
        ISegmentDefinitionRepository definitions,
        ISegmentRepository segments,
        ISegmentRenderer renderer,
        ILogger logger)
    {
        _definitions = definitions ?? throw new ArgumentNullException(nameof(definitions));
        _segments = segments ?? throw new ArgumentNullException(nameof(segments));
        _renderer = renderer ?? throw new ArgumentNullException(nameof(renderer));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public IReadOnlyList<SegmentDefinitionCatalogEntry> GetEntries()
    {
        var instanceCounts = CountInstancesByDefinition();
        return _definitions.GetAll()
            .OrderBy(d => d.Mark, StringComparer.OrdinalIgnoreCase)
            .Select(d =>
            {
                // A definition with no placed segments is absent from the dictionary, so
                // TryGetValue leaves count at 0.
                instanceCounts.TryGetValue(d.Id, out var count);
                return new SegmentDefinitionCatalogEntry(d, count);
            })
            .ToList();
    }

    public bool IsMarkUnique(string mark, Guid? excludeDefinitionId = null)
    {
        // The mark is compared against the list that PlacementTypeList.DefinitionsWithInstances
        // builds from all definitions and all segments, not against the raw definition list.
        var definitions = PlacementTypeList.DefinitionsWithInstances(
            _definitions.GetAll(),
            _segments.GetAll());
        return SegmentDefinitionMarkRules.IsUnique(mark, excludeDefinitionId, definitions);
    }

    public void Delete(Guid definitionId)
    {
        var definition = _definitions.FindById(definitionId)
            ?? throw new InvalidOperationException(
                $"No segment definition loaded with id {definitionId}.");

        // ToList copies the matches before the loop deletes from the same repository, and the
        // count is reused in the log.
        var placedSegments = _segments.GetAll()
            .Where(s => s.DefinitionId == definitionId)
            .ToList();

        foreach (var segment in placedSegments)
        {
            _renderer.Erase(segment.Id);
            _segments.Delete(segment.Id);
        }

        // The definition is removed only after each placed segment has been erased and deleted; if
        // one of those calls throws, the definition stays.
        _definitions.Delete(definitionId);

        _logger.Information(
            "SegmentDefinitionCatalogService: deleted {Mark} ({DefinitionId}) and {Count} placed segment(s)",
            definition.Mark,
            definitionId,
            placedSegments.Count);
    }

    private Dictionary<Guid, int> CountInstancesByDefinition()
    {
        // One pass over all segments: definition ids A, A, B yield {A: 2, B: 1}.
        var counts = new Dictionary<Guid, int>();
        foreach (var segment in _segments.GetAll())
        {
            counts.TryGetValue(segment.DefinitionId, out var current);
            counts[segment.DefinitionId] = current + 1;
        }

        return counts;
    }
}
