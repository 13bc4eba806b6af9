using System;
using System.Collections.Generic;
using Lormetra.Segments.Core.Abstractions;

namespace Lormetra.Segments.Core.Storage
{
    /// <summary>
    /// Pure helpers for segment/definition-store maintenance.
    /// </summary>
    public static class SegmentOrphanCleanupLogic
    {
        /// <summary>
        /// Returns the ids of segments in <paramref name="repository"/> whose
        /// element no longer exists — i.e. ids not present in
        /// <paramref name="liveSegmentIds"/>.
        ///
        /// <para>Pure: takes the live-id set as input and asks the repository for
        /// the full catalog. No I/O of its own.</para>
        /// </summary>
        public static IReadOnlyList<Guid> FindOrphans(
            IEnumerable<Guid> liveSegmentIds,
            ISegmentRepository repository)
        {
            if (repository == null) throw new ArgumentNullException(nameof(repository));

            // HashSet throws on a null sequence. An empty sequence marks every stored segment as
            // an orphan, so DeleteOrphans would then delete the whole catalog.
            var live = new HashSet<Guid>(liveSegmentIds);
            var orphans = new List<Guid>();
            foreach (var segment in repository.GetAll())
            {
                if (!live.Contains(segment.Id))
                    orphans.Add(segment.Id);
            }
            return orphans;
        }

        /// <summary>
        /// Convenience: identify orphans and delete each one from the repository.
        /// Returns the count deleted (useful for tests and logging).
        /// </summary>
        public static int DeleteOrphans(
            IEnumerable<Guid> liveSegmentIds,
            ISegmentRepository repository)
        {
            // The full list is built before any delete, so the repository is not changed while
            // GetAll is being enumerated.
            var orphanIds = FindOrphans(liveSegmentIds, repository);
            foreach (var id in orphanIds)
                repository.Delete(id);
            // This counts ids passed to Delete; whether each delete removed anything is not
            // checked.
            return orphanIds.Count;
        }

        /// <summary>
        /// Returns the ids of definitions that are not referenced by any segment
        /// still in the catalog.
        /// </summary>
        public static IReadOnlyList<Guid> FindOrphanDefinitions(
            ISegmentDefinitionRepository definitions,
            ISegmentRepository repository)
        {
            if (definitions == null) throw new ArgumentNullException(nameof(definitions));
            if (repository == null) throw new ArgumentNullException(nameof(repository));

            // Every segment still stored counts, orphaned ones included. Run DeleteOrphans first
            // to also free definitions used only by those segments.
            var referenced = new HashSet<Guid>();
            foreach (var segment in repository.GetAll())
                referenced.Add(segment.DefinitionId);

            var orphans = new List<Guid>();
            foreach (var def in definitions.GetAll())
            {
                if (!referenced.Contains(def.Id))
                    orphans.Add(def.Id);
            }
            return orphans;
        }

        /// <summary>Sweep orphan definitions out of the catalog. Returns the count deleted.</summary>
        public static int DeleteOrphanDefinitions(
            ISegmentDefinitionRepository definitions,
            ISegmentRepository repository)
        {
            // As with segments, ids are collected before any delete.
            var orphanIds = FindOrphanDefinitions(definitions, repository);
            foreach (var id in orphanIds)
                definitions.Delete(id);
            return orphanIds.Count;
        }
    }
}
