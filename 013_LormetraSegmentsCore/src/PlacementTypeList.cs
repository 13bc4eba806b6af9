using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core;

/// <summary>
/// Segment types shown in the Place ribbon stack: only catalog types that already have at least one placed instance
/// (per <see cref="Segment.DefinitionId"/> in the document), so you pick a type and place again without re-adding it there.
/// </summary>
public static class PlacementTypeList
{
    /// <summary>
    /// Definitions that appear in <paramref name="segments"/> for <paramref name="definitions"/>, sorted by mark.
    /// </summary>
    public static IReadOnlyList<SegmentDefinition> DefinitionsWithInstances(
        IReadOnlyList<SegmentDefinition> definitions,
        IEnumerable<Segment> segments)
    {
        if (definitions is null)
            throw new ArgumentNullException(nameof(definitions));

        if (segments is null)
            throw new ArgumentNullException(nameof(segments));

        // Definition ids are collected once, so the filter below costs one hash lookup per
        // definition.
        var idsWithInstances = new HashSet<Guid>();
        foreach (var s in segments)
            idsWithInstances.Add(s.DefinitionId);

        // Instances whose id matches no definition are ignored, and definitions without instances
        // are dropped. The sort ignores case, and OrderBy is stable, so equal marks keep their
        // input order.
        return definitions
            .Where(d => idsWithInstances.Contains(d.Id))
            .OrderBy(d => d.Mark, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
