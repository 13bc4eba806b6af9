using System;
using System.Collections.Generic;
using Lormetra.Segments.Core.Abstractions;

namespace App.FaceCorners
{
    /// <summary>
    /// One read of a document's segment catalog: the types with their instance counts, the
    /// schedule-aligned grouping of the placed plates, and the schedule groups with their views.
    /// </summary>
    public sealed class CatalogSnapshot
    {
        public CatalogSnapshot(
            IReadOnlyList<SegmentDefinitionCatalogEntry> entries,
            PlateCatalogSelectionData data,
            IReadOnlyList<SegmentScheduleGroupInfo> scheduleGroups)
        {
            Entries = entries ?? throw new ArgumentNullException(nameof(entries));
            Data = data ?? throw new ArgumentNullException(nameof(data));
            ScheduleGroups = scheduleGroups ?? throw new ArgumentNullException(nameof(scheduleGroups));
        }

        public IReadOnlyList<SegmentDefinitionCatalogEntry> Entries { get; }

        public PlateCatalogSelectionData Data { get; }

        public IReadOnlyList<SegmentScheduleGroupInfo> ScheduleGroups { get; }
    }
}
