/*
 * Holds four prepared collections for a later computation: a list of catalog entries, plate IDs
 * keyed by GUID, catalog entries keyed by group name, and a count per group name. The constructor
 * rejects null arguments and stores the references it is given. Each accessor method hands the
 * same reference back unchanged.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Infrastructure;
using Lormetra.Segments.Storage;
namespace App.FaceCorners
{
    /// <summary>
    /// Validated snapshot of compatible selected Segments used by the compute flow.
    /// </summary>
    internal sealed class LookupTables
    {
        /// <summary>
        /// Stored exactly as passed to the constructor. No copy is taken, so later changes to the
        /// caller's underlying list show through Segments().
        /// </summary>
        private readonly System.Collections.Generic.IReadOnlyList<ExcludedTypeCatalogEntry> segments;

        /// <summary>
        /// Each GUID key maps to a list of plate IDs. The dictionary is shared with the caller, not
        /// copied.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<Lormetra.Segments.Domain.ValueObjects.PlateId>> platesByGuid;

        private readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ScheduleGroupCatalogEntry>> entriesByGroup;

        /// <summary>
        /// Holds one count per group name, read back unchanged through PlateCountByGroup().
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, int> plateCountByGroup;

        /// <summary>
        /// Initializes the compute source snapshot.
        /// </summary>
        public LookupTables(
            System.Collections.Generic.IReadOnlyList<ExcludedTypeCatalogEntry> segments,
            System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<Lormetra.Segments.Domain.ValueObjects.PlateId>> platesByGuid,
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ScheduleGroupCatalogEntry>> entriesByGroup,
            System.Collections.Generic.Dictionary<string, int> plateCountByGroup)
        {
            // Arguments are checked in order, and the first null one throws ArgumentNullException,
            // so no accessor can return null. Empty collections are accepted.
            this.segments = segments ?? throw new System.ArgumentNullException(global::Resources.StringTable.CachedText323());
            this.platesByGuid = platesByGuid ?? throw new System.ArgumentNullException(global::Resources.StringTable.CachedText324());
            this.entriesByGroup = entriesByGroup ?? throw new System.ArgumentNullException(global::Resources.StringTable.CachedText325());
            this.plateCountByGroup = plateCountByGroup ?? throw new System.ArgumentNullException(global::Resources.StringTable.CachedText326());
        }

        /// <summary>
        /// Gets the compatible selected Segments.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<ExcludedTypeCatalogEntry> Segments()
        {
            return segments;
        }

        /// <summary>
        /// Gets Plate IDs grouped by GUID.
        /// </summary>
        public System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<Lormetra.Segments.Domain.ValueObjects.PlateId>> PlatesByGuid()
        {
            // Returns the stored mutable dictionary itself, so adding or removing entries through
            // it changes what every later caller sees.
            return platesByGuid;
        }

        /// <summary>
        /// Gets selected elements grouped by schedule group.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ScheduleGroupCatalogEntry>> EntriesByGroup()
        {
            return entriesByGroup;
        }

        /// <summary>
        /// Gets the included plate count per schedule group.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, int> PlateCountByGroup()
        {
            return plateCountByGroup;
        }
    }
}
