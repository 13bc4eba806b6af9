using System;
using System.Collections.Generic;

namespace Lormetra.Segments.Core.Abstractions
{
    /// <summary>
    /// Represents a section in the schedule group catalog containing a group name and its entries.
    /// </summary>
    /// <example>
    /// <![CDATA[
    /// var entries = new List<ScheduleGroupCatalogEntry>();
    /// var section = new ScheduleGroupCatalogSection("Group Name", entries);
    /// ]]>
    /// </example>
    /// <seealso cref="ScheduleGroupCatalogEntry"/>
    public sealed class ScheduleGroupCatalogSection
    {
        /// <summary>
        /// Initializes a new instance of the ScheduleGroupCatalogSection class.
        /// </summary>
        /// <param name="groupName">The schedule group name.</param>
        /// <param name="entries">The catalog entries.</param>
        /// <example>
        /// <![CDATA[
        /// var entries = new List<ScheduleGroupCatalogEntry>();
        /// var section = new ScheduleGroupCatalogSection("Group Name", entries);
        /// ]]>
        /// </example>
        public ScheduleGroupCatalogSection(
            string groupName,
            IReadOnlyList<ScheduleGroupCatalogEntry> entries)
        {
            // A null, empty or whitespace-only name falls back to the shared ungrouped name, so
            // GroupName is never blank. Other names are trimmed, so " Group A " and "Group A" give
            // the same section name.
            GroupName = string.IsNullOrWhiteSpace(groupName) ? Metadata.Norwegian.Default.UngroupedGroupName : groupName.Trim();
            // Entries may be an empty list but not null. The list is kept by reference.
            Entries = entries ?? throw new ArgumentNullException(nameof(entries));
        }

        /// <summary>
        /// Gets the schedule group name.
        /// </summary>
        /// <value>
        /// The trimmed schedule group name.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var section = new ScheduleGroupCatalogSection("Group Name", entries);
        /// var name = section.GroupName;
        /// ]]>
        /// </example>
        public string GroupName { get; }

        /// <summary>
        /// Gets the catalog entries for this group.
        /// </summary>
        /// <value>
        /// A read-only list of <see cref="ScheduleGroupCatalogEntry"/>.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var section = new ScheduleGroupCatalogSection("Group Name", entries);
        /// var catalogEntries = section.Entries;
        /// ]]>
        /// </example>
        public IReadOnlyList<ScheduleGroupCatalogEntry> Entries { get; }
    }
}
