/*
 * Appends schedule-group and excluded catalog rows to a collection the caller owns. Entries are
 * first grouped by definition id, and the groups keep the order in which each id first appears. A
 * definition whose length mode is not Unique yields one flat row per entry. A Unique definition
 * yields a parent row with aggregated counts and ids, followed directly by one indented variant
 * row per entry. The total count for each definition is looked up in the supplied map and is zero
 * when the id is missing.
 */
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Localization;

namespace Lormetra.Segments.UI.ViewModels;

/// <summary>
/// Builds tree-style catalog rows: <see cref="TypeCatalogRowKind.TypeParent"/> +
/// indented <see cref="TypeCatalogRowKind.TypeVariant"/> children for unique-length definitions.
/// </summary>
internal static class TypeCatalogTreeBuilder
{
    /// <summary>
    /// Rows are appended in place, so anything already in the collection stays before them.
    /// </summary>
    public static void AppendScheduleGroupEntries(
        ICollection<TypeCatalogRowViewModel> entries,
        IReadOnlyList<ScheduleGroupCatalogEntry> groupEntries,
        IReadOnlyDictionary<Guid, int> totalInstanceCountByDefinition,
        IPluginStrings strings,
        IUnitService? unitService = null)
    {
        foreach (DefinitionCluster cluster in ClusterByDefinition(
                     groupEntries,
                     entry => entry.Definition))
        {
            // The lookup's result is ignored, so a definition missing from the map gets a total of
            // 0.
            totalInstanceCountByDefinition.TryGetValue(cluster.Definition.Id, out int totalInstanceCount);

            // Only the first definition instance seen for the id decides flat or tree layout for
            // the whole group.
            if (cluster.Definition.LengthInheritanceMode != LengthInheritanceMode.Unique)
            {
                foreach (ScheduleGroupCatalogEntry entry in cluster.ScheduleEntries)
                    entries.Add(TypeCatalogRowViewModel.CreateScheduleGroupType(
                        entry,
                        totalInstanceCount,
                        strings,
                        unitService));
                continue;
            }

            AppendUniqueScheduleCluster(entries, cluster.ScheduleEntries, totalInstanceCount, strings, unitService);
        }
    }

    /// <summary>
    /// Mirrors the schedule-group method, but builds excluded rows and uses the excluded side of
    /// each entry.
    /// </summary>
    public static void AppendExcludedEntries(
        ICollection<TypeCatalogRowViewModel> entries,
        IReadOnlyList<ExcludedTypeCatalogEntry> excludedEntries,
        IReadOnlyDictionary<Guid, int> totalInstanceCountByDefinition,
        IPluginStrings strings,
        IUnitService? unitService = null)
    {
        foreach (DefinitionCluster cluster in ClusterByDefinition(
                     excludedEntries,
                     entry => entry.Definition))
        {
            totalInstanceCountByDefinition.TryGetValue(cluster.Definition.Id, out int totalInstanceCount);

            if (cluster.Definition.LengthInheritanceMode != LengthInheritanceMode.Unique)
            {
                foreach (ExcludedTypeCatalogEntry entry in cluster.ExcludedEntries)
                    entries.Add(TypeCatalogRowViewModel.CreateExcludedType(
                        entry,
                        totalInstanceCount,
                        strings,
                        unitService));
                continue;
            }

            AppendUniqueExcludedCluster(entries, cluster.ExcludedEntries, totalInstanceCount, strings, unitService);
        }
    }

    /// <summary>
    /// Needs at least one variant, because variants[0] supplies the parent's definition. Clusters
    /// from ClusterByDefinition always hold the entry that created them. The parent is added before
    /// its children, which keeps the tree order in a flat list.
    /// </summary>
    private static void AppendUniqueScheduleCluster(
        ICollection<TypeCatalogRowViewModel> entries,
        IReadOnlyList<ScheduleGroupCatalogEntry> variants,
        int totalInstanceCount,
        IPluginStrings strings,
        IUnitService? unitService = null)
    {
        SegmentDefinition definition = variants[0].Definition;
        // Merges the ids of all variants without duplicates. For example, variants with plates
        // {p1,p2} and {p2,p3} give {p1,p2,p3}.
        IReadOnlyList<PlateId> selectablePlateIds = variants
            .SelectMany(entry => entry.IncludedPlateIds)
            .Distinct()
            .ToList();
        IReadOnlyList<Guid> selectableSegmentIds = variants
            .SelectMany(entry => entry.IncludedSegmentIds)
            .Distinct()
            .ToList();
        // This sum does not remove shared instances, so the two variants above, with two instances
        // each, give 4.
        int rowInstanceCount = variants.Sum(entry => entry.IncludedInstanceCount);

        entries.Add(TypeCatalogRowViewModel.CreateTypeParent(
            definition,
            totalInstanceCount,
            rowInstanceCount,
            selectablePlateIds,
            selectableSegmentIds,
            strings.InstanceCountTooltipScheduleGroup,
            useExcludedBackground: false,
            unitService));

        foreach (ScheduleGroupCatalogEntry entry in variants)
            entries.Add(TypeCatalogRowViewModel.CreateTypeVariantFromScheduleGroup(
                entry,
                totalInstanceCount,
                strings,
                useExcludedBackground: false,
                unitService));
    }

    /// <summary>
    /// Excluded counterpart of the schedule cluster, with the excluded tooltip and the excluded
    /// background on the parent.
    /// </summary>
    private static void AppendUniqueExcludedCluster(
        ICollection<TypeCatalogRowViewModel> entries,
        IReadOnlyList<ExcludedTypeCatalogEntry> variants,
        int totalInstanceCount,
        IPluginStrings strings,
        IUnitService? unitService = null)
    {
        SegmentDefinition definition = variants[0].Definition;
        IReadOnlyList<PlateId> selectablePlateIds = variants
            .SelectMany(entry => entry.ExcludedPlateIds)
            .Distinct()
            .ToList();
        IReadOnlyList<Guid> selectableSegmentIds = variants
            .SelectMany(entry => entry.ExcludedSegmentIds)
            .Distinct()
            .ToList();
        int rowInstanceCount = variants.Sum(entry => entry.ExcludedInstanceCount);

        entries.Add(TypeCatalogRowViewModel.CreateTypeParent(
            definition,
            totalInstanceCount,
            rowInstanceCount,
            selectablePlateIds,
            selectableSegmentIds,
            strings.InstanceCountTooltipExcluded,
            useExcludedBackground: true,
            unitService));

        foreach (ExcludedTypeCatalogEntry entry in variants)
            entries.Add(TypeCatalogRowViewModel.CreateTypeVariantFromExcluded(
                entry,
                totalInstanceCount,
                strings,
                unitService));
    }

    /// <summary>
    /// The dictionary maps each definition id to its position in the list, so groups keep
    /// first-seen order and each entry is placed in one lookup. For example, entries on definitions
    /// A, B, A give groups [A: first and third, B: second]. The definition object kept is the first
    /// one seen for the id. Empty input gives no groups.
    /// </summary>
    private static IEnumerable<DefinitionCluster> ClusterByDefinition<T>(
        IReadOnlyList<T> entries,
        Func<T, SegmentDefinition> definitionSelector)
    {
        List<DefinitionCluster> clusters = new();
        Dictionary<Guid, int> indexById = new();

        foreach (T entry in entries)
        {
            SegmentDefinition definition = definitionSelector(entry);
            if (!indexById.TryGetValue(definition.Id, out int index))
            {
                index = clusters.Count;
                indexById[definition.Id] = index;
                clusters.Add(new DefinitionCluster(definition));
            }

            clusters[index].Add(entry);
        }

        return clusters;
    }

    /// <summary>
    /// Holds both entry lists. Each ClusterByDefinition call passes a single entry type, so only
    /// the matching list gets filled.
    /// </summary>
    private sealed class DefinitionCluster
    {
        public DefinitionCluster(SegmentDefinition definition)
        {
            Definition = definition;
            ScheduleEntries = new List<ScheduleGroupCatalogEntry>();
            ExcludedEntries = new List<ExcludedTypeCatalogEntry>();
        }

        public SegmentDefinition Definition { get; }
        public List<ScheduleGroupCatalogEntry> ScheduleEntries { get; }
        public List<ExcludedTypeCatalogEntry> ExcludedEntries { get; }

        /// <summary>
        /// Dispatches on the entry's runtime type. An entry of any other type is dropped without an
        /// error.
        /// </summary>
        public void Add<T>(T entry)
        {
            switch (entry)
            {
                case ScheduleGroupCatalogEntry scheduleEntry:
                    ScheduleEntries.Add(scheduleEntry);
                    break;
                case ExcludedTypeCatalogEntry excludedEntry:
                    ExcludedEntries.Add(excludedEntry);
                    break;
            }
        }
    }
}
