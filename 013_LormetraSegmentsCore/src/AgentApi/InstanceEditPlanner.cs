using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.AgentApi;

/// <summary>
/// Pure planner behind the bulk <c>segments.instance.edit</c> command:
/// turns a set of segment ids + the target length / color the caller wants into a
/// concrete <see cref="InstanceEditPlan"/> the handler applies — one definition
/// edit per distinct shared type peeled off to Unique mode, then one change per
/// segment the edit actually touches.
///
/// <para>Pure (no Revit, no WPF): given the same inputs it returns the same plan.
/// A segment whose definition is not in <see cref="LengthInheritanceMode.Unique"/>
/// mode is never written into that shared definition; the caller either opts in to
/// peeling it off to Unique first or gets an
/// <see cref="InstanceEditOutcome.RequiresUnique"/> result listing the shared
/// definitions.</para>
///
/// <para>The planner works directly off the segment ids the caller passes in and
/// de-dupes them first so a caller passing the same id twice doesn't
/// double-apply an edit.</para>
/// </summary>
public static class InstanceEditPlanner
{
    // Tolerance for "different length": differing by less than this (in internal
    // length units — Revit's own decimal-feet length) is treated as already-equal, no
    // redundant write.
    private const double ToleranceFeet = 1e-9;

    /// <summary>
    /// Plans a bulk instance edit. <paramref name="catalog"/> is every definition in
    /// the active document (used to look up each segment's definition).
    /// <paramref name="units"/> is reserved for symmetry with the other planners and
    /// unused (target length is carried in internal feet).
    /// </summary>
    /// <param name="segmentIds">Segment ids to edit. De-duplicated first; an empty
    /// effective list returns <see cref="InstanceEditOutcome.NotApplicable"/> with a
    /// "nothing to do" reason rather than planning zero edits.</param>
    /// <param name="newLengthFeet">Target length in internal Revit feet
    /// (<c>segments.instance.edit</c>'s <c>geometry.lengthFeet</c>), or
    /// <c>null</c> to leave lengths untouched (a color-only edit).</param>
    /// <param name="newRalCode">Target RAL code (<c>color.ralCode</c>), or <c>null</c>
    /// to leave the color untouched (a length-only edit).</param>
    /// <param name="switchTypeToUnique">Caller's explicit opt-in to peel each
    /// SHARED-mode definition any requested segment touched down to Unique before
    /// writing. <c>false</c> returns <see cref="InstanceEditOutcome.RequiresUnique"/>
    /// for any SHARED-mode definition touched, rather than
    /// mutating the shared definition in place.</param>
    /// <param name="units">The active document's units (reserved for symmetry
    /// with the other planners; unused).</param>
    public static InstanceEditPlan Plan(
        IReadOnlyList<Guid> segmentIds,
        IReadOnlyList<SegmentDefinition> catalog,
        IReadOnlyList<Segment> segments,
        double? newLengthFeet,
        string? newRalCode,
        bool switchTypeToUnique,
        AgentUnits units)
    {
        if (segmentIds is null) throw new ArgumentNullException(nameof(segmentIds));
        if (catalog is null) throw new ArgumentNullException(nameof(catalog));
        if (segments is null) throw new ArgumentNullException(nameof(segments));
        if (units is null) throw new ArgumentNullException(nameof(units));

        // First-seen order is kept, so the changes and unchanged ids follow the caller's order
        // without repeats; for example [a, b, a] becomes [a, b].
        List<Guid> effective = Dedupe(segmentIds);
        // ToDictionary throws ArgumentException on a duplicate definition or segment id, so the
        // catalog and segment lists must each hold unique ids.
        var definitionsById = catalog.ToDictionary(d => d.Id);
        var segmentsById = segments.ToDictionary(s => s.Id);

        // Resolve each requested segment id -> its segment + that segment's
        // definition. A requested id no loaded segment has is reported as not found.
        var missing = effective.Where(id => !segmentsById.ContainsKey(id)).ToList();
        // Missing ids take priority over every other check: one unknown id makes the plan report
        // only the missing ids, with no shared-definition or change information.
        if (missing.Count > 0)
        {
            return new InstanceEditPlan(
                Outcome: InstanceEditOutcome.SegmentNotFound,
                MissingSegmentIds: missing,
                TypesRequiringUnique: Array.Empty<SegmentDefinition>(),
                TypesToSwitchToUnique: Array.Empty<SegmentDefinitionEditRequest>(),
                SegmentChanges: Array.Empty<InstanceEditChange>(),
                UnchangedSegmentIds: Array.Empty<Guid>(),
                Message: "No loaded segment found for id(s): " + string.Join(", ", missing) + ".");
        }

        // Every id here is known to exist in segmentsById, but the definition lookup throws
        // KeyNotFoundException if a segment's DefinitionId is not in the catalog; no not-found
        // outcome covers a missing definition.
        var resolved = effective
            .Select(id => (plate: segmentsById[id], def: definitionsById[segmentsById[id].DefinitionId]))
            .ToList();

        // Every definition of a requested segment that is not already Unique is
        // shared — writing the new length/color into it would propagate to every
        // segment using it. Those definitions are collected (distinct, by mark) so
        // the requested segments can be peeled off to Unique instead.
        var sharedTouched = resolved
            .Select(x => x.def)
            .Where(d => d.LengthInheritanceMode != LengthInheritanceMode.Unique)
            .GroupBy(d => d.Id)
            .Select(g => g.First())
            .OrderBy(d => d.Mark, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // When the caller has not opted in, no per-segment changes are planned at all, even for
        // requested segments whose definitions are already Unique; the whole request is refused.
        if (sharedTouched.Count > 0 && !switchTypeToUnique)
        {
            string names = string.Join(", ", sharedTouched.Select(d => "'" + d.Mark + "'"));
            return new InstanceEditPlan(
                Outcome: InstanceEditOutcome.RequiresUnique,
                MissingSegmentIds: Array.Empty<Guid>(),
                TypesRequiringUnique: sharedTouched,
                TypesToSwitchToUnique: Array.Empty<SegmentDefinitionEditRequest>(),
                SegmentChanges: Array.Empty<InstanceEditChange>(),
                UnchangedSegmentIds: Array.Empty<Guid>(),
                Message: "One or more requested segments share their segment with another, "
                    + "untouched plate (shared segment: " + names + "). Pass "
                    + "switchTypeToUnique=true to peel just those segments off to their own "
                    + "segment(s) before changing their length/color, or drop the shared plates "
                    + "from the request to leave them untouched.");
        }

        // Build one definition edit per SHARED definition we're about to peel off
        // to Unique before any per-segment write. Definitions already Unique need none.
        var planDefinitionEdits = sharedTouched
            .Select(d => SegmentDefinitionEditRequest.ForLengthModeToggle(d, LengthInheritanceMode.Unique, false))
            .ToList();

        // Resolve the target color once (same RAL for every change this plan
        // makes). A code that doesn't resolve to RGB keeps each segment's
        // current color values.
        string? targetRal = null;
        SegmentColor? targetColor = null;
        // A blank or whitespace-only code leaves colour untouched, the same as null.
        if (!string.IsNullOrWhiteSpace(newRalCode))
        {
            targetRal = RalColorLookup.NormalizeCode(newRalCode!);
            if (RalColorLookup.TryGetRgb(targetRal, out var rgb))
            {
                targetColor = rgb;
            }
        }

        var changes = new List<InstanceEditChange>();
        var unchangedIds = new List<Guid>();
        foreach (var (plate, def) in resolved)
        {
            double currentLength = SegmentEffectiveLength.Resolve(plate, def);
            string currentRal = SegmentEffectiveRal.Resolve(plate, def);
            SegmentColor currentColor = SegmentEffectiveConstructionColor.Resolve(plate, def);
            // A RAL code that normalizes but has no RGB entry still counts as a colour edit: the
            // code changes while the RGB values stay as they are.
            SegmentColor newColor = targetRal is null ? currentColor : targetColor ?? currentColor;

            // The tolerance is applied to the absolute difference, so a target 5e-10 feet away
            // from the current length is treated as unchanged and the segment lands in the
            // unchanged list.
            bool lengthChanges = newLengthFeet is not null
                && Math.Abs(currentLength - newLengthFeet.Value) >= ToleranceFeet;
            // Colour counts as changing when either the RAL string differs ordinally or any RGB
            // channel differs, so a segment already carrying the same code with stale RGB values
            // is still rewritten.
            bool colorChanges = targetRal is not null
                && (!string.Equals(currentRal, targetRal, StringComparison.Ordinal)
                    || currentColor.R != newColor.R
                    || currentColor.G != newColor.G
                    || currentColor.B != newColor.B);

            // A segment needing neither a length nor a colour write is listed as unchanged, so the
            // handler can report it without touching it.
            if (!lengthChanges && !colorChanges)
            {
                unchangedIds.Add(plate.Id);
                continue;
            }

            changes.Add(new InstanceEditChange(
                SegmentId: plate.Id,
                Mark: def.Mark,
                LengthChanged: lengthChanges,
                OldLengthFeet: currentLength,
                NewLengthFeet: newLengthFeet ?? currentLength,
                PaintChanged: colorChanges,
                OldRalCode: currentRal,
                NewRalCode: targetRal ?? currentRal,
                OldColor: currentColor,
                NewColor: newColor));
        }

        // Peeling shared definitions to Unique counts as work on its own, so a request whose
        // segments all already match but touch a shared definition with switchTypeToUnique=true is
        // still Ready with only definition edits.
        if (planDefinitionEdits.Count == 0 && changes.Count == 0)
        {
            return new InstanceEditPlan(
                Outcome: InstanceEditOutcome.NotApplicable,
                MissingSegmentIds: Array.Empty<Guid>(),
                TypesRequiringUnique: Array.Empty<SegmentDefinition>(),
                TypesToSwitchToUnique: planDefinitionEdits,
                SegmentChanges: changes,
                UnchangedSegmentIds: unchangedIds,
                Message: "Every requested segment already has the requested length and color — nothing to do.");
        }

        return new InstanceEditPlan(
            Outcome: InstanceEditOutcome.Ready,
            MissingSegmentIds: Array.Empty<Guid>(),
            TypesRequiringUnique: Array.Empty<SegmentDefinition>(),
            TypesToSwitchToUnique: planDefinitionEdits,
            SegmentChanges: changes,
            UnchangedSegmentIds: unchangedIds,
            Message: null);
    }

    /// <summary>
    /// HashSet.Add returns false on a repeat, which is what drops later duplicates while keeping
    /// the first position.
    /// </summary>
    private static List<Guid> Dedupe(IReadOnlyList<Guid> items)
    {
        var seen = new HashSet<Guid>();
        var ordered = new List<Guid>(items.Count);
        foreach (var item in items)
        {
            if (seen.Add(item)) ordered.Add(item);
        }
        return ordered;
    }
}
