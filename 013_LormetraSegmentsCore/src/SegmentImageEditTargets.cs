using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core;

/// <summary>
/// Resolves which placed instances receive catalog image / face flag / name updates on one definition.
/// Explicit seed segment ids select the operation family (hover preview or selection),
/// even when some instances use their own length.
/// </summary>
public static class SegmentImageEditTargets
{
    /// <summary>
    /// Ids targeted when the companion edit writes length to every linked instance.
    /// </summary>
    public static IReadOnlyList<Guid> Resolve(
        SegmentDefinition definition,
        IReadOnlyList<Segment> instances,
        Core.Abstractions.LengthEditScope lengthEditScope,
        IReadOnlyList<Guid>? seedSegmentIds)
    {
        if (definition is null) throw new ArgumentNullException(nameof(definition));
        if (instances is null) throw new ArgumentNullException(nameof(instances));

        // Catalog-driven lengths or an all-instances scope target every instance, ignoring seeds.
        if (definition.LengthInheritanceMode == LengthInheritanceMode.Shared ||
            lengthEditScope == Core.Abstractions.LengthEditScope.AllInstances)
        {
            return instances.Select(static s => s.Id).ToList();
        }

        // Default-only edits touch the catalog entry and no placed instances.
        if (lengthEditScope == Core.Abstractions.LengthEditScope.DefaultOnly)
            return Array.Empty<Guid>();

        if (seedSegmentIds is null || seedSegmentIds.Count == 0)
            return Array.Empty<Guid>();

        var seedIds = new HashSet<Guid>(seedSegmentIds);
        var groupKeys = new HashSet<CatalogInstanceGroupKey>();
        foreach (var segment in instances)
        {
            if (!seedIds.Contains(segment.Id))
                continue;

            // Seeds only pick group keys; seed ids missing from the instances contribute nothing.
            groupKeys.Add(CatalogInstanceGroupKey.Create(definition, segment));
        }

        if (groupKeys.Count == 0)
            return Array.Empty<Guid>();

        var targets = new List<Guid>();
        foreach (var segment in instances)
        {
            // Every instance sharing a seed's group key is targeted, including those that were not
            // seeded themselves.
            if (groupKeys.Contains(CatalogInstanceGroupKey.Create(definition, segment)))
                targets.Add(segment.Id);
        }

        return targets;
    }

    /// <summary>
    /// Whether the companion should call <c>NotifySegmentImageUpdatedAsync</c> on the definition.
    /// </summary>
    public static bool ShouldUpdateDefinitionImage(
        LengthInheritanceMode mode,
        Core.Abstractions.LengthEditScope lengthEditScope) =>
        mode == LengthInheritanceMode.Shared ||
        lengthEditScope is Core.Abstractions.LengthEditScope.DefaultOnly or Core.Abstractions.LengthEditScope.AllInstances;
}
