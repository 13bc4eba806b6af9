using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Abstractions
{
    /// <summary>
    /// Represents plate catalog selection data containing schedule group sections, excluded entries and included plate ids.
    /// </summary>
    /// <example>
    /// <![CDATA[
    /// var sections = new List<ScheduleGroupCatalogSection>();
    /// var excluded = new List<ExcludedTypeCatalogEntry>();
    /// var included = new Dictionary<Guid, IReadOnlyList<PlateId>>();
    /// var data = new PlateCatalogSelectionData(sections, excluded, included);
    /// ]]>
    /// </example>
    /// <seealso cref="ScheduleGroupCatalogSection"/>
    /// <seealso cref="ExcludedTypeCatalogEntry"/>
    public sealed class PlateCatalogSelectionData
    {
        /// <summary>
        /// Initializes a new instance of the PlateCatalogSelectionData class.
        /// </summary>
        /// <param name="scheduleGroupSections">The schedule group sections.</param>
        /// <param name="excludedEntries">The excluded entries.</param>
        /// <param name="includedPlateIdsByDefinition">Explicit instance-level plate ids included per definition.</param>
        /// <exception cref="ArgumentNullException">Thrown when any required parameter is null.</exception>
        /// <example>
        /// <![CDATA[
        /// var sections = new List<ScheduleGroupCatalogSection>();
        /// var excluded = new List<ExcludedTypeCatalogEntry>();
        /// var included = new Dictionary<Guid, IReadOnlyList<PlateId>>();
        /// var data = new PlateCatalogSelectionData(sections, excluded, included);
        /// ]]>
        /// </example>
        public PlateCatalogSelectionData(
            IReadOnlyList<ScheduleGroupCatalogSection> scheduleGroupSections,
            IReadOnlyList<ExcludedTypeCatalogEntry> excludedEntries,
            IReadOnlyDictionary<Guid, IReadOnlyList<PlateId>> includedPlateIdsByDefinition)
        {
            // All three collections are stored by reference, not copied. A caller that still holds
            // a mutable list or dictionary behind them can change what this instance exposes
            // later. Null is rejected for each, while empty collections are accepted.
            ScheduleGroupSections = scheduleGroupSections ?? throw new ArgumentNullException(nameof(scheduleGroupSections));
            ExcludedEntries = excludedEntries ?? throw new ArgumentNullException(nameof(excludedEntries));
            // Keys are definition GUIDs, and each value lists plate ids included at instance level
            // for that definition. Nothing here checks that these keys match definitions in the
            // sections or in the excluded entries, and an empty dictionary is valid.
            IncludedPlateIdsByDefinition = includedPlateIdsByDefinition ?? throw new ArgumentNullException(nameof(includedPlateIdsByDefinition));
        }

        /// <summary>
        /// Gets the schedule group sections.
        /// </summary>
        /// <value>
        /// A read-only list of <see cref="ScheduleGroupCatalogSection"/>.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var data = new PlateCatalogSelectionData(sections, excluded, included);
        /// var groupSections = data.ScheduleGroupSections;
        /// ]]>
        /// </example>
        public IReadOnlyList<ScheduleGroupCatalogSection> ScheduleGroupSections { get; }

        /// <summary>
        /// Gets the excluded entries.
        /// </summary>
        /// <value>
        /// A read-only list of <see cref="ExcludedTypeCatalogEntry"/>.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var data = new PlateCatalogSelectionData(sections, excluded, included);
        /// var excludedEntries = data.ExcludedEntries;
        /// ]]>
        /// </example>
        public IReadOnlyList<ExcludedTypeCatalogEntry> ExcludedEntries { get; }

        /// <summary>
        /// Gets the explicit included plate ids per definition.
        /// </summary>
        public IReadOnlyDictionary<Guid, IReadOnlyList<PlateId>> IncludedPlateIdsByDefinition { get; }
    }
}
