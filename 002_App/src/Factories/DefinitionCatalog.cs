/*
 * Builds a catalog of segment definitions, each paired with how many segments name it as their
 * OwnerId, checks whether a definition name is free, and deletes a definition together with its
 * segments. GetAll counts segments in one pass, then sorts definitions by Mark ignoring case.
 * Delete clears each segment's link in the link store before removing the segment from the item
 * repository. It removes the definition itself only after all of its segments are gone, then logs
 * how many were removed.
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

/// <summary>Lists definitions with instance counts and deletes definitions with cascading deletion.</summary>
public sealed class DefinitionCatalog : CatalogService
{
    private readonly IMarkerRepository _definitions;
    private readonly IItemRepository _segments;
    private readonly ISegmentLinkStore _renderer;
    private readonly ILogger _logger;

    /// <summary>Initializes the instance.</summary>
    public DefinitionCatalog(
        IMarkerRepository definitions,
        IItemRepository segments,
        ISegmentLinkStore renderer,
        ILogger logger)
    {
        _definitions = definitions ?? throw new ArgumentNullException(StringTable.CachedText045());
        _segments = segments ?? throw new ArgumentNullException(StringTable.CachedText044());
        _renderer = renderer ?? throw new ArgumentNullException(StringTable.CachedString831());
        _logger = logger ?? throw new ArgumentNullException(StringTable.CachedText054());
    }

    /// <inheritdoc />
    public IReadOnlyList<CatalogEntry> GetAll()
    {
        // Counting once into a dictionary keeps each definition's lookup constant-time instead of
        // rescanning every segment per definition.
        var counts = BuildInstanceCounts();
        return _definitions.GetAll()
            .OrderBy(d => d.Mark, StringComparer.OrdinalIgnoreCase)
            .Select(d => new CatalogEntry(d, counts.TryGetValue(d.Id, out var n) ? n : 0))
            .ToList();
    }

    /// <inheritdoc />
    public bool IsNameUnique(string name, Guid? exceptId = null)
    {
        // The name check sees both the definitions and the current segments, and an exceptId lets
        // a definition keep its own name on rename.
        var existing = RegisteredDefinitions.Filter(
            _definitions.GetAll(), _segments.GetAll());
        return NameAvailability.IsNameAvailable(name, exceptId, existing);
    }

    /// <inheritdoc />
    public void Delete(Guid definitionId)
    {
        // An unknown id throws before anything is cleared or removed.
        var definition = _definitions.Get(definitionId) ?? throw new InvalidOperationException(
            string.Format(StringTable.CachedString832(), definitionId));
        // ToList takes a snapshot so the removals in the loop don't change the sequence being
        // iterated, and its Count is reused in the log.
        var instances = _segments.GetAll().Where(s => s.OwnerId == definitionId).ToList();
        foreach (var segment in instances)
        {
            // The link is cleared while the segment still exists, before it leaves the repository.
            _renderer.Clear(segment.Id);
            _segments.Remove(segment.Id);
        }
        _definitions.Remove(definitionId);
        _logger.Information(
            StringTable.CachedString837(),
            definition.Mark,
            definitionId,
            instances.Count);
    }

    /// <summary>Indexes instance counts by definition id.</summary>
    private Dictionary<Guid, int> BuildInstanceCounts()
    {
        var counts = new Dictionary<Guid, int>();
        foreach (var segment in _segments.GetAll())
        {
            // For an owner not yet seen, TryGetValue leaves n at 0, so three segments with the
            // same owner end at a count of 3.
            counts.TryGetValue(segment.OwnerId, out var n);
            counts[segment.OwnerId] = n + 1;
        }
        return counts;
    }
}
