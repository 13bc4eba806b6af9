/*
 * Builds a plan for editing selected segment instances from loaded definitions and segments. The
 * selection is deduplicated, and the plan fails with SegmentNotFound if any selected id has no
 * loaded segment. Non-unique owner definitions are then either rejected with RequiresUnique or
 * planned as one unique placement each. Next, each segment's resolved length, RAL label and RGB
 * are compared with the requested values. Changed segments become InstanceEdit entries and
 * unchanged ones are listed as already resolved. The status is NotApplicable when nothing needs
 * doing, otherwise Ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Segments;
using Lormetra.Segments.Core;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;

namespace Contracts
{
    /// <summary>
    /// Plans an edit of selected segment instances. Every selected segment must be loaded.
    /// Non-unique definitions become unique placements, if that is allowed. The length and
    /// RAL color changes of each segment are recorded.
    /// </summary>
    public static class EditInstancesPlanner
    {
        /// <summary>
        /// Length differences smaller than this, in feet, count as no change. This absorbs
        /// floating-point noise from resolved lengths.
        /// </summary>
        private const double ToleranceFeet = 1e-9;

        /// <param name="newRalCode">Optional; normalized and applied as the new RAL color for every edited segment.</param>
        /// <param name="allowExistingParametricUnique">When true, non-unique definitions of the selected segments are planned as new unique placements instead of being rejected.</param>
        public static EditInstancesPlan BuildSegmentResult(
            IReadOnlyList<Guid> selectedSegmentIds,
            IReadOnlyList<SegmentProfile> definitions,
            IReadOnlyList<Segment2> segments,
            double? desiredLengthFeet,
            string newRalCode,
            bool allowExistingParametricUnique,
            ProjectUnits projectUnits)
        {
            if (selectedSegmentIds == null)
            {
                throw new ArgumentNullException(nameof(selectedSegmentIds));
            }

            if (definitions == null)
            {
                throw new ArgumentNullException(nameof(definitions));
            }

            if (segments == null)
            {
                throw new ArgumentNullException(nameof(segments));
            }

            if (projectUnits == null)
            {
                throw new ArgumentNullException(nameof(projectUnits));
            }

            var normalizedSelectedSegmentIds = DedupeSegmentIds(selectedSegmentIds);
            // ToDictionary throws on a duplicate Id, so definitions and segments must each have
            // distinct ids.
            var definitionsById = definitions.ToDictionary(definition => definition.Id);
            var segmentsById = segments.ToDictionary(segment => segment.Id);
            // Holds the id of every loaded segment, not just the selected ones. It is used only to
            // detect selected ids with no loaded segment.
            var selectedSegmentIdSet = new HashSet<Guid>(segmentsById.Keys);
            // Missing ids keep the deduplicated selection order, so the error message lists them
            // in the order the caller selected them.
            var missingSelectedSegmentIds = normalizedSelectedSegmentIds.Where(segmentId => !selectedSegmentIdSet.Contains(segmentId)).ToList();
            if (missingSelectedSegmentIds.Count > 0)
            {
                return new EditInstancesPlan(
                    Status.SegmentNotFound,
                    missingSelectedSegmentIds,
                    Array.Empty<SegmentProfile>(),
                    Array.Empty<PlacementCommand>(),
                    Array.Empty<InstanceEdit>(),
                    Array.Empty<Guid>(),
                    "One or more selected segments could not be found in the loaded job data: " +
                    string.Join(", ", missingSelectedSegmentIds) +
                    ". The Uniquify workflow must fail closed when any selected segment instance cannot be resolved.");
            }

            // Each selected segment's OwnerId must be a key in definitions. Otherwise the indexer
            // throws instead of returning a status.
            var selectedSegmentsWithDefinitions = normalizedSelectedSegmentIds
                .Select(segmentId => new
                {
                    Segment = segmentsById[segmentId],
                    Definition = definitionsById[segmentsById[segmentId].OwnerId],
                })
                .ToList();

            // Gathers each distinct non-unique definition once, even when several selected
            // segments share it. The list is ordered by Mark ignoring case, so the plan and
            // message order do not depend on selection order.
            var sharedNonUniqueDefinitions = selectedSegmentsWithDefinitions
                .Select(pair => pair.Definition)
                .Where(definition => definition.Sharing != InstanceMode.Unique)
                .GroupBy(definition => definition.Id)
                .Select(group => group.First())
                .OrderBy(definition => definition.Mark, StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (sharedNonUniqueDefinitions.Count > 0 && !allowExistingParametricUnique)
            {
                // Each Mark is wrapped on both sides by the same cached string before the names
                // are joined with commas.
                var parametricNames = string.Join(", ", sharedNonUniqueDefinitions.Select(definition => StringTable.CachedString892() + definition.Mark + StringTable.CachedString892()));
                return new EditInstancesPlan(
                    Status.RequiresUnique,
                    Array.Empty<Guid>(),
                    sharedNonUniqueDefinitions,
                    Array.Empty<PlacementCommand>(),
                    Array.Empty<InstanceEdit>(),
                    Array.Empty<Guid>(),
                    "Selected segments still use Parametric definitions: " +
                    parametricNames +
                    ". Task 2 migration does not auto-uniquify these definitions yet.");
            }

            // Creates one unique placement per distinct definition, not per segment. Two segments
            // sharing a definition therefore yield a single placement.
            var uniquePlacements = sharedNonUniqueDefinitions
                .Select(definition => PlacementCommand.Create(definition, InstanceMode.Unique, false))
                .ToList();

            string normalizedNewRal = null;
            Lormetra.Segments.Domain.ValueObjects.SegmentColor? newColorRgb = null;
            // A null, empty or whitespace code means no color change is requested. In that case
            // normalizedNewRal stays null and colorChanged is false for every segment.
            if (!string.IsNullOrWhiteSpace(newRalCode))
            {
                normalizedNewRal = RalColorLookup.NormalizeCode(newRalCode);
                // If the normalized code has no RGB entry, newColorRgb stays null. The desired RGB
                // then falls back to the segment's current RGB, so only the label comparison can
                // mark a color change.
                if (RalColorLookup.TryGetRgb(normalizedNewRal, out var rgb))
                {
                    newColorRgb = rgb;
                }
            }

            var nonUniquePlans = new List<InstanceEdit>();
            var alreadyResolvedSegmentIds = new List<Guid>();

            foreach (var selectedSegmentWithDefinition in selectedSegmentsWithDefinitions)
            {
                var segment = selectedSegmentWithDefinition.Segment;
                var definition = selectedSegmentWithDefinition.Definition;
                var effectiveLengthFeet =
                    LengthResolver.ResolveLength(segment, definition);
                var currentRal = LabelResolver.ResolveLabel(segment, definition);
                var effectiveRGBForUnique =
                    ColorResolver.ResolveSegmentColor(segment, definition);
                // Without a requested length, desired equals the current length. Because
                // lengthChanged also requires HasValue, the length is never flagged in that case.
                var desired = desiredLengthFeet ?? effectiveLengthFeet;
                var desiredRal = normalizedNewRal ?? currentRal;
                var desiredRGBForUnique = normalizedNewRal != null
                    ? (newColorRgb ?? effectiveRGBForUnique)
                    : effectiveRGBForUnique;

                // Example: a current length of 10.0 ft and a requested 10.0000000001 ft differ by
                // 1e-10, which is below the tolerance, so no length change is recorded.
                var lengthChanged =
                    desiredLengthFeet.HasValue
                    && Math.Abs(effectiveLengthFeet - desired) >= ToleranceFeet;
                // A change is flagged if the label differs ordinally or any RGB channel differs.
                // Case or spacing differences in the label therefore count as a change.
                var colorChanged =
                    normalizedNewRal != null
                    && (!string.Equals(currentRal, desiredRal, StringComparison.Ordinal)
                        || effectiveRGBForUnique.R != desiredRGBForUnique.R
                        || effectiveRGBForUnique.G != desiredRGBForUnique.G
                        || effectiveRGBForUnique.B != desiredRGBForUnique.B);

                // A segment that already matches the request is recorded as resolved rather than
                // planned, so the caller can report it without editing it.
                if (!lengthChanged && !colorChanged)
                {
                    alreadyResolvedSegmentIds.Add(segment.Id);
                    continue;
                }

                nonUniquePlans.Add(new InstanceEdit(
                    segment.Id,
                    definition.Mark,
                    lengthChanged,
                    effectiveLengthFeet,
                    desired,
                    colorChanged,
                    currentRal,
                    desiredRal,
                    effectiveRGBForUnique,
                    desiredRGBForUnique));
            }

            // NotApplicable is returned only when there are no placements and no edits. The
            // resolved ids are still passed on.
            if (uniquePlacements.Count == 0 && nonUniquePlans.Count == 0)
            {
                return new EditInstancesPlan(
                    Status.NotApplicable,
                    Array.Empty<Guid>(),
                    Array.Empty<SegmentProfile>(),
                    uniquePlacements,
                    nonUniquePlans,
                    alreadyResolvedSegmentIds,
                    "No selected segments require a new Unique definition.");
            }

            // Ready carries no message, and its missing-id and rejected-definition lists are
            // empty.
            return new EditInstancesPlan(
                Status.Ready,
                Array.Empty<Guid>(),
                Array.Empty<SegmentProfile>(),
                uniquePlacements,
                nonUniquePlans,
                alreadyResolvedSegmentIds,
                null);
        }

        /// <summary>
        /// Keeps the first occurrence of each id in its original order. For example, [A, B, A, C]
        /// becomes [A, B, C].
        /// </summary>
        private static List<Guid> DedupeSegmentIds(IReadOnlyList<Guid> selectedSegmentIds)
        {
            var uniqueSegmentIds = new HashSet<Guid>();
            var orderedUniqueSegmentIds = new List<Guid>(selectedSegmentIds.Count);
            foreach (var segmentId in selectedSegmentIds)
            {
                if (uniqueSegmentIds.Add(segmentId))
                {
                    orderedUniqueSegmentIds.Add(segmentId);
                }
            }

            return orderedUniqueSegmentIds;
        }
    }
}
