using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core.AgentApi
{
    public sealed record PlannedTypeTransition(
        Guid SegmentId,
        string OldMark,
        string TargetMark,
        SegmentInstanceTypeChangeRequest Request);

    public sealed record ChangeTypePlan(
        ChangeTypeOutcome Outcome,
        SegmentDefinition? TargetDefinition,
        IReadOnlyList<Guid> MissingSegmentIds,
        IReadOnlyList<Guid> SkippedAlreadyTarget,
        IReadOnlyList<LengthConfirmationItem> LengthConfirmations,
        IReadOnlyList<PlannedTypeTransition> Transitions,
        string? Message);

    // Pure planning of change_type:
    //   (a) target type validation against the catalog (Id first, then Mark,
    //       trimmed, OrdinalIgnoreCase);
    //   (b) per-segment existence check against the supplied segments;
    //   (c) the length-confirmation gate, reusing the shared predicate
    //       SegmentLengthModeTransition.MarkChangeRequiresLengthConfirmation;
    //   (d) planning ONLY: when nothing is unconfirmed and at least one segment actually
    //       changes type, emit the transitions for the caller to apply via the per-segment
    //       type-change request. Already-target segments are reported, not re-run.
    // This type performs no IO.
    public static class ChangeTypePlanner
    {
        public static ChangeTypePlan Plan(
            IReadOnlyList<Guid> segmentIds,
            Guid? targetTypeId,
            string? targetMark,
            bool confirmLengthAdjustment,
            IReadOnlyList<SegmentDefinition> catalog,
            IReadOnlyList<Segment> segments,
            AgentUnits units)
        {
            if (segmentIds == null) throw new ArgumentNullException(nameof(segmentIds));
            if (catalog == null) throw new ArgumentNullException(nameof(catalog));
            if (segments == null) throw new ArgumentNullException(nameof(segments));
            if (units == null) throw new ArgumentNullException(nameof(units));

            // The target is resolved before the segments are looked at, so a bad target reports
            // TypeNotFound even when the segment ids are also unknown.
            SegmentDefinition? target = ResolveTarget(catalog, targetTypeId, targetMark);
            if (target is null)
            {
                return new ChangeTypePlan(ChangeTypeOutcome.TypeNotFound, null, Array.Empty<Guid>(),
                    Array.Empty<Guid>(), Array.Empty<LengthConfirmationItem>(), Array.Empty<PlannedTypeTransition>(),
                    Message: "No segment type exists for the requested target — no segment modified. Run segment_types to list available types.");
            }

            // Duplicate ids collapse to their first occurrence, keeping request order, so a
            // segment is checked and planned once.
            List<Guid> requested = Dedup(segmentIds);
            // ToDictionary throws on a duplicate Id, so the catalog and the segment list must each
            // hold unique Ids.
            Dictionary<Guid, SegmentDefinition> catalogById = catalog.ToDictionary(d => d.Id);
            Dictionary<Guid, Segment> segmentsById = segments.ToDictionary(s => s.Id);

            // (b) existence check — unknown Guids are reported and nothing is planned.
            List<Guid> missing = requested.Where(id => !segmentsById.ContainsKey(id)).ToList();
            // All ids are validated before any planning, so a single unknown id yields
            // SegmentNotFound with no transitions.
            if (missing.Count > 0)
            {
                return new ChangeTypePlan(ChangeTypeOutcome.SegmentNotFound, target, missing,
                    Array.Empty<Guid>(), Array.Empty<LengthConfirmationItem>(), Array.Empty<PlannedTypeTransition>(),
                    Message: "Unknown segment_id(s): " + string.Join(", ", missing) + " — no segment modified.");
            }

            List<Guid> skipped = new List<Guid>();
            List<LengthConfirmationItem> lengthItems = new List<LengthConfirmationItem>();
            List<PlannedTypeTransition> transitions = new List<PlannedTypeTransition>();

            // (c) length-confirmation gate, reusing the shared predicate. When unconfirmed,
            // the affected segments are collected and no transition is returned.
            foreach (Guid id in requested)
            {
                Segment segment = segmentsById[id];
                // A segment already on the target type is reported as skipped and gets no
                // transition, so it never counts toward the Ready outcome.
                if (segment.DefinitionId == target.Id)
                {
                    skipped.Add(id);
                    continue;
                }

                // Every segment's current DefinitionId must be in the catalog; otherwise the
                // indexer throws KeyNotFoundException.
                SegmentDefinition current = catalogById[segment.DefinitionId];
                if (SegmentLengthModeTransition.MarkChangeRequiresLengthConfirmation(segment, current, target)
                    && !confirmLengthAdjustment)
                {
                    // Lengths are resolved in feet and converted only for display, so the items
                    // carry user units.
                    double currentFeet = SegmentEffectiveLength.Resolve(segment, current);
                    lengthItems.Add(new LengthConfirmationItem(
                        id,
                        current.Mark,
                        target.Mark,
                        units.FeetToDisplay(currentFeet),
                        units.FeetToDisplay(target.Dimensions.Length)));
                }

                // The transition is built even for an unconfirmed length change; the lengthItems
                // check below then discards every transition, so one unconfirmed segment blocks
                // the whole batch.
                transitions.Add(new PlannedTypeTransition(
                    id,
                    current.Mark,
                    target.Mark,
                    new SegmentInstanceTypeChangeRequest(id, target.Id, confirmLengthAdjustment)));
            }

            // Length confirmation outranks NotApplicable and Ready: no transitions are returned
            // while any item is pending.
            if (lengthItems.Count > 0)
            {
                return new ChangeTypePlan(ChangeTypeOutcome.RequiresLengthConfirmation, target,
                    Array.Empty<Guid>(), skipped, lengthItems, Array.Empty<PlannedTypeTransition>(),
                    Message: $"{lengthItems.Count} sketch segment(s) would change dimension when changed to type '{target.Mark}' — not changed. Ask the user, then call change_type with target, segment_ids and confirm_length_adjustment=true to apply.");
            }

            if (transitions.Count == 0)
            {
                return new ChangeTypePlan(ChangeTypeOutcome.NotApplicable, target,
                    Array.Empty<Guid>(), skipped, Array.Empty<LengthConfirmationItem>(), transitions,
                    Message: $"Every requested segment is already type '{target.Mark}' — nothing changed.");
            }

            // lengthItems is always empty at this point, because any item has already returned
            // RequiresLengthConfirmation above.
            return new ChangeTypePlan(ChangeTypeOutcome.Ready, target,
                Array.Empty<Guid>(), skipped, lengthItems, transitions, Message: null);
        }

        private static SegmentDefinition? ResolveTarget(
            IReadOnlyList<SegmentDefinition> catalog, Guid? targetTypeId, string? targetMark)
        {
            // Guid Id check FIRST, then Mark (trimmed, OrdinalIgnoreCase).
            if (targetTypeId.HasValue)
            {
                SegmentDefinition? byId = catalog.FirstOrDefault(d => d.Id == targetTypeId.Value);
                // A supplied Id that is not in the catalog fails outright; the Mark is not tried
                // as a fallback.
                if (byId is null) return null;
                // When BOTH target_type_id and target_mark are supplied, the Mark is still
                // checked against the resolved definition — a contradicting Mark must NOT be
                // silently ignored (that would set a different type than the caller asked for).
                if (!string.IsNullOrWhiteSpace(targetMark) &&
                    !string.Equals(byId.Mark, targetMark!.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                return byId;
            }

            // With no Id and a blank Mark there is nothing to resolve, so the result is null and
            // the outcome is TypeNotFound.
            if (string.IsNullOrWhiteSpace(targetMark)) return null;
            return SegmentDefinitionCatalogLookup.FindByMark(targetMark!, catalog);
        }

        /// <summary>
        /// Uses a HashSet for membership and a List for order, so the first occurrence wins and the
        /// input order is kept.
        /// </summary>
        private static List<Guid> Dedup(IReadOnlyList<Guid> ids)
        {
            HashSet<Guid> seen = new HashSet<Guid>();
            List<Guid> result = new List<Guid>(ids.Count);
            foreach (Guid id in ids)
            {
                if (seen.Add(id)) result.Add(id);
            }

            return result;
        }
    }
}
