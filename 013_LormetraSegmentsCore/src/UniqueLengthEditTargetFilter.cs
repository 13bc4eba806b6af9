using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core
{
    /// <summary>
    /// Pure filter for Type Edit write-back: only selected segments in the edited definition may receive
    /// unique-length overrides. Host/other-type selections are ignored.
    /// </summary>
    public static class UniqueLengthEditTargetFilter
    {
        /// <summary>
        /// Keeps selected ids whose segment exists and belongs to definitionId, in selection order.
        /// Duplicate ids are kept as given. Ids that findById cannot resolve are skipped.
        /// </summary>
        public static IReadOnlyList<Guid> FilterToDefinition(
            IEnumerable<Guid> selectedSegmentIds,
            Guid definitionId,
            Func<Guid, Segment?> findById)
        {
            if (selectedSegmentIds is null) throw new ArgumentNullException(nameof(selectedSegmentIds));
            if (findById is null) throw new ArgumentNullException(nameof(findById));

            var applicable = new List<Guid>();
            foreach (var id in selectedSegmentIds)
            {
                var candidate = findById(id);
                // A null lookup covers selections that are not segments, such as hosts.
                if (candidate is null || candidate.DefinitionId != definitionId)
                    continue;

                applicable.Add(id);
            }

            return applicable;
        }
    }
}
