/*
 * Collapses a batch of resolved sync work units into an execution list. Each unit is filed into a
 * dictionary chosen by its action type and keyed by the identity that action affects, so a later
 * unit with the same key overwrites an earlier one. The dictionaries are then concatenated in a
 * fixed category order.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core;

/// <summary>
/// Orders queued sync work: element reverts, then type changes, then length groups,
/// then color groups, then definition actions. No-op units are dropped; the last unit per key wins.
/// </summary>
public static class SegmentParameterSyncWorkPlanner
{
    public static IReadOnlyList<SegmentParameterSyncWorkUnit> PlanExecution(
        IReadOnlyList<SegmentParameterSyncWorkUnit> units)
    {
        if (units == null) throw new ArgumentNullException(nameof(units));
        if (units.Count == 0) return Array.Empty<SegmentParameterSyncWorkUnit>();

        var element = new Dictionary<long, SegmentParameterSyncWorkUnit>();
        var instanceType = new Dictionary<Guid, SegmentParameterSyncWorkUnit>();
        var group = new Dictionary<
            (Guid DefinitionId, double GroupSourceLengthFeet), SegmentParameterSyncWorkUnit>();
        var colorGroup = new Dictionary<
            (Guid DefinitionId, string GroupSourceRalCode, byte R, byte G, byte B),
            SegmentParameterSyncWorkUnit>();
        var definition = new Dictionary<Guid, SegmentParameterSyncWorkUnit>();

        foreach (var u in units)
        {
            // No-op units, and any action type not matched by a case, go into no bucket and are
            // dropped from the result.
            switch (u.Action)
            {
                case SegmentParameterSyncAction.NoOpAction:
                    break;
                case SegmentParameterSyncAction.RevertAction:
                    // Example: a revert on element 7, a length edit for definition D at 10 ft,
                    // then another revert on element 7 yield two units: the second revert, then
                    // the length edit.
                    element[u.ElementId] = u;
                    break;
                case SegmentParameterSyncAction.ChangeInstanceTypeAction:
                    instanceType[u.SegmentId] = u;
                    break;
                case SegmentParameterSyncAction.EditInstanceLengthAction editLength:
                    // Length edits coalesce per definition and source length, so edits from
                    // different starting lengths in one definition stay separate.
                    group[(u.DefinitionId, editLength.GroupSourceLengthFeet)] = u;
                    break;
                case SegmentParameterSyncAction.EditInstanceColorAction editColor:
                    colorGroup[(
                        u.DefinitionId,
                        editColor.GroupSourceRalCode,
                        editColor.GroupSourceConstructionColor.R,
                        editColor.GroupSourceConstructionColor.G,
                        editColor.GroupSourceConstructionColor.B)] = u;
                    break;
                // Type edits and shared-edit confirmations share one key per definition, so the
                // later of either kind replaces the other.
                case SegmentParameterSyncAction.EditTypeAction:
                case SegmentParameterSyncAction.ConfirmSharedLengthOrColorEditAction:
                    definition[u.DefinitionId] = u;
                    break;
            }
        }

        // Within each category, order follows the dictionary's enumeration.
        var ordered = new List<SegmentParameterSyncWorkUnit>(
            element.Count + instanceType.Count + group.Count + colorGroup.Count + definition.Count);
        ordered.AddRange(element.Values);
        ordered.AddRange(instanceType.Values);
        ordered.AddRange(group.Values);
        ordered.AddRange(colorGroup.Values);
        ordered.AddRange(definition.Values);
        return ordered;
    }
}
