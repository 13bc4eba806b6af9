/*
 * Decides what a request to change segments to another type should do, without modifying anything.
 * Plan resolves the target profile and deduplicates the selection. It then checks that every id
 * exists among allSegments and sorts each segment into already-target, length-confirmation
 * candidate or issue to apply. The returned ChangeTypePlan carries a decision type telling the
 * caller which case holds. Lengths in candidates are converted through ProjectUnits so they can be
 * shown in project units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Segments;
using Model;
using Resources;
namespace Contracts
{
public static class SegmentPlanner
{
    public static ChangeTypePlan Plan(
        IReadOnlyList<Guid> selectedSegmentIds,
        Guid? selectedTargetTypeId,
        string targetMark,
        bool confirmLengthAdjustment,
        IReadOnlyList<SegmentProfile> catalog,
        IReadOnlyList<Segment2> allSegments,
        ProjectUnits units)
    {
        if (selectedSegmentIds == null) throw new ArgumentNullException(nameof(selectedSegmentIds));
        if (catalog == null) throw new ArgumentNullException(nameof(catalog));
        if (allSegments == null) throw new ArgumentNullException(nameof(allSegments));
        if (units == null) throw new ArgumentNullException(nameof(units));

        // A null here covers an unknown id, an id whose mark disagrees with the given name, and a
        // missing name with no id.
        SegmentProfile targetType = ResolveTargetType(catalog, selectedTargetTypeId, targetMark);
        if (targetType == null)
            return new ChangeTypePlan(
                LengthSyncDecisionType.TypeNotFound, null,
                Array.Empty<Guid>(), Array.Empty<Guid>(),
                Array.Empty<LengthChangeCandidate>(), Array.Empty<SegmentIssue>(),
                "Hedef uzunluk doğrulanamadı; katalogda tanımlı uzunluk targeti yok.");

        // Duplicates are dropped keeping first-occurrence order, so reports follow the order of
        // selection.
        var distinctIds = Deduplicate(selectedSegmentIds);
        // ToDictionary throws if two catalog profiles, or two segments, share an Id.
        var catalogById = catalog.ToDictionary(t => t.Id());
        var segmentsById = allSegments.ToDictionary(s => s.Id());

        // Every unresolved id is reported at once, and no segment is planned while any id is
        // missing.
        var missingIds = distinctIds.Where(id => !segmentsById.ContainsKey(id)).ToList();
        if (missingIds.Count > 0)
            return new ChangeTypePlan(
                LengthSyncDecisionType.SegmentNotFound, targetType,
                missingIds, Array.Empty<Guid>(),
                Array.Empty<LengthChangeCandidate>(), Array.Empty<SegmentIssue>(),
                "Seçili segment(ler) Revit projesinde çözülmedi: " + string.Join(", ", missingIds) + ".");

        var alreadyTarget = new List<Guid>();
        var lengthChangeables = new List<LengthChangeCandidate>();
        var issues = new List<SegmentIssue>();

        foreach (var id in distinctIds)
        {
            var seg = segmentsById[id];
            // A segment already owned by the target profile needs no change, so it is only
            // recorded and never becomes an issue.
            if (seg.OwnerId() == targetType.Id())
            {
                alreadyTarget.Add(id);
                continue;
            }

            // Precondition: each selected segment's owner must be in the catalog, or this indexer
            // throws KeyNotFoundException.
            var currentType = catalogById[seg.OwnerId()];

            // Length candidates are collected only when the length adjustment is not confirmed.
            if (SegmentMatching.CanReplace(seg, currentType, targetType) && !confirmLengthAdjustment)
            {
                var currentLength = LengthResolver.ResolveLength(seg, currentType);
                lengthChangeables.Add(new LengthChangeCandidate(id, currentType.Mark(), targetType.Mark(),
                    units.ToProjectLength(currentLength),
                    units.ToProjectLength(targetType.Size().Length)));
            }

            // Every segment not already of the target type becomes an issue, whether or not it is
            // also a length candidate. Its ScopedKey records the confirmation flag that the plan
            // was made with.
            issues.Add(new SegmentIssue(id, currentType.Mark(), targetType.Mark(),
                new ScopedKey(id, targetType.Id(), confirmLengthAdjustment)));
        }

        // Any candidate takes precedence and the issues are discarded, so the caller must plan
        // again with confirmation set. Example: 3 selected, 1 already of the target type and 2
        // replaceable, unconfirmed, gives RequiresLengthConfirmation with a count of 2.
        if (lengthChangeables.Count > 0)
            return new ChangeTypePlan(
                LengthSyncDecisionType.RequiresLengthConfirmation, targetType,
                Array.Empty<Guid>(), alreadyTarget,
                lengthChangeables, Array.Empty<SegmentIssue>(),
                string.Format(StringTable.LengthConfirmationFormat(), lengthChangeables.Count, targetType.Mark()));

        // No issues means every distinct id already had the target type, or the selection was
        // empty.
        if (issues.Count == 0)
            return new ChangeTypePlan(
                LengthSyncDecisionType.NotApplicable, targetType,
                Array.Empty<Guid>(), alreadyTarget,
                Array.Empty<LengthChangeCandidate>(), issues,
                "Seçili segmentler zaten hedef tipte: " + targetType.Mark() + StringTable.CachedText272());

        // lengthChangeables is empty here, because a non-empty list returned above.
        return new ChangeTypePlan(
            LengthSyncDecisionType.Ready, targetType,
            Array.Empty<Guid>(), alreadyTarget,
            lengthChangeables, issues,
            null);
    }

    private static SegmentProfile ResolveTargetType(
        IReadOnlyList<SegmentProfile> catalog,
        Guid? selectedTargetTypeId,
        string targetTypeName)
    {
        // When an id is given, a non-blank name acts only as a cross-check: a case-insensitive
        // mismatch with the trimmed name rejects an otherwise matching id.
        if (selectedTargetTypeId.HasValue)
        {
            var byId = catalog.FirstOrDefault(t => t.Id() == selectedTargetTypeId.Value);
            if (byId == null) return null;
            if (!string.IsNullOrWhiteSpace(targetTypeName)
                && !string.Equals(byId.Mark(), targetTypeName.Trim(), StringComparison.OrdinalIgnoreCase))
                return null;
            return byId;
        }

        // Without an id, the profile is looked up by name, and a blank name yields no target.
        return string.IsNullOrWhiteSpace(targetTypeName)
            ? null
            : ModelLookup.FindItemByName(targetTypeName, catalog);
    }

    private static List<Guid> Deduplicate(IReadOnlyList<Guid> ids)
    {
        var seen = new HashSet<Guid>();
        // Presizing to the input count avoids regrowth, since the result can never be longer than
        // the input.
        var unique = new List<Guid>(ids.Count);
        foreach (var id in ids)
            if (seen.Add(id)) unique.Add(id);
        return unique;
    }
}
}
