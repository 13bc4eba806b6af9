/*
 * Turns one parameter editor commit into a single action: no change, a revert with a reason, a
 * switch to another type, an instance-only length or paint edit, a request to confirm a
 * shared-type edit, or a type edit. The checks run in a fixed order: unchanged values, then mark
 * and dimension validity, then a mark naming another type, then mark uniqueness, then unique-mode
 * single-field edits. Only after all of these is a full edit request built.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

/// <summary>
/// Pure decision logic for syncing a segment parameter editor.
/// All inputs are plain domain objects.
/// </summary>
public static class SegmentParameterSyncDecision
{
    /// <summary>
    /// Decides the action for a parameter editor commit.
    /// </summary>
    /// <param name="values">Current editor state.</param>
    /// <param name="segment">The placed segment being edited.</param>
    /// <param name="currentDefinition">The segment's current segment type.</param>
    /// <param name="catalog">All segment types in the document (used to detect mark edits).</param>
    public static SegmentParameterSyncAction Decide(
        SegmentParameterValues values,
        Segment segment,
        SegmentDefinition currentDefinition,
        IReadOnlyList<SegmentDefinition> catalog,
        int instanceCount = 1)
    {
        // Unchanged values return here before validation, so an untouched editor never produces a
        // revert.
        if (values.Matches(segment, currentDefinition)) return SegmentParameterSyncAction.NoOp;

        if (!values.IsMarkValid) return SegmentParameterSyncAction.Revert(SegmentParameterSyncRevertReason.EmptyMark);
        if (!values.TryToDimensions(out var dimensions)) return SegmentParameterSyncAction.Revert(SegmentParameterSyncRevertReason.InvalidDimensions);

        // The trimmed mark is used both for the lookup and for the request, so surrounding
        // whitespace never counts as a different mark.
        var newMark = values.Mark.Trim();

        // Detect mark pointing at a different type — caller switches instance assignment.
        var target = SegmentDefinitionCatalogLookup.FindByMark(newMark, catalog);
        // Only the target id is returned; other values changed in the same commit are not carried
        // by this action.
        if (target != null && target.Id != currentDefinition.Id)
            return SegmentParameterSyncAction.ChangeInstanceType(target.Id);

        // Mark must be unique across catalog (excluding current definition).
        if (!SegmentDefinitionMarkRules.IsUnique(newMark, currentDefinition.Id, catalog))
            return SegmentParameterSyncAction.Revert(SegmentParameterSyncRevertReason.DuplicateMark);

        if (currentDefinition.LengthInheritanceMode == LengthInheritanceMode.Unique
            && values.IsLengthOnlyChange(segment, currentDefinition))
        {
            // VALUE EDIT: unique-mode segments store length divergence on the segment instance, never the type
            var instanceLengthFeet = SegmentEffectiveLength.Resolve(segment, currentDefinition);
            // Passes both the requested length and the currently resolved one, e.g. 10 and 12 ft,
            // so the caller has the new and old values.
            return SegmentParameterSyncAction.EditInstanceLength(values.Length, instanceLengthFeet);
        }

        // VALUE EDIT: unique-mode segments store paint divergence on the segment instance, never the type
        if (currentDefinition.LengthInheritanceMode == LengthInheritanceMode.Unique
            && values.IsColorOnlyChange(segment, currentDefinition))
        {
            var instanceRal = SegmentEffectiveRal.Resolve(segment, currentDefinition);
            var instanceColor = SegmentEffectiveConstructionColor.Resolve(segment, currentDefinition);
            // The RAL code is normalised first; when the lookup finds no RGB for it, the code
            // still changes but the instance keeps its current construction color.
            var targetRal = SegmentDefinition.NormalizeRalCode(values.RalCode);
            var targetColor = RalColorLookup.TryGetRgb(targetRal, out var rgb) ? rgb : instanceColor;
            return SegmentParameterSyncAction.EditInstanceColor(targetRal, targetColor, instanceRal, instanceColor);
        }

        var description = values.Description;
        var unfoldedWidth = values.UnfoldedWidth;
        // In unique mode this point is reached only when more than a single length or paint value
        // changed, since those cases returned above; a length that differs from the resolved one
        // by 1e-9 or more makes the edit single-instance.
        var lengthChanged = currentDefinition.LengthInheritanceMode == LengthInheritanceMode.Unique
            && !AreLengthsEqual(values.Length, SegmentEffectiveLength.Resolve(segment, currentDefinition));
        // For example, a unique type with editor length 10 against a resolved 12 gives
        // SingleInstance with this segment as the only target, a unique type with a matching
        // length gives DefaultOnly, and any shared type gives AllInstances.
        var scope = currentDefinition.LengthInheritanceMode == LengthInheritanceMode.Unique
            ? lengthChanged ? LengthEditScope.SingleInstance : LengthEditScope.DefaultOnly
            : LengthEditScope.AllInstances;
        var ral = SegmentDefinition.NormalizeRalCode(values.RalCode);
        // An unknown RAL code keeps the type's current construction color rather than the
        // instance's.
        var constructionColor = RalColorLookup.TryGetRgb(ral, out var rgb2) ? rgb2 : currentDefinition.ConstructionColor;
        // A blank description or unfolded width becomes null and other values are trimmed;
        // transparency is fixed at 0, the image path is marked unspecified, and no inheritance
        // mode or previous group length is passed.
        var request = new SegmentDefinitionEditRequest(
            currentDefinition.Id,
            mark: newMark,
            description: string.IsNullOrWhiteSpace(description) ? null : description.Trim(),
            dimensions: dimensions,
            transparency: 0,
            imagePath: null,
            imagePathSpecified: false,
            unfoldedWidth: string.IsNullOrWhiteSpace(unfoldedWidth) ? null : unfoldedWidth.Trim(),
            scheduleGroup: values.ScheduleGroup,
            ralCode: ral,
            constructionColor: constructionColor,
            lengthInheritanceMode: null,
            lengthEditScope: scope,
            previousLengthForGroupEdit: null,
            targetSegmentIdsForLengthEdit: scope == LengthEditScope.SingleInstance ? new[] { segment.Id } : null);

        // A shared type with more than one instance asks for confirmation when the commit changes
        // only the length or only the paint; instanceCount defaults to 1, so callers that omit it
        // go straight to EditType.
        if (currentDefinition.LengthInheritanceMode == LengthInheritanceMode.Shared
            && instanceCount > 1
            && (values.IsLengthOnlyChange(segment, currentDefinition)
                || values.IsColorOnlyChange(segment, currentDefinition)))
        {
            var sharedLengthChanged = !AreLengthsEqual(
                values.Length,
                SegmentEffectiveLength.Resolve(segment, currentDefinition));
            // A paint change is judged by RAL code alone under ordinal comparison; construction
            // color is not compared here.
            var paintChanged = !string.Equals(
                ral,
                SegmentEffectiveRal.Resolve(segment, currentDefinition),
                StringComparison.Ordinal);
            return SegmentParameterSyncAction.ConfirmSharedLengthOrColorEdit(
                request,
                values.Length,
                ral,
                constructionColor,
                sharedLengthChanged,
                paintChanged);
        }

        return SegmentParameterSyncAction.EditType(request);
    }

    /// <summary>
    /// Uses the same 1e-9 ft tolerance that SegmentInstanceModeTransition applies to lengths.
    /// </summary>
    private static bool AreLengthsEqual(double a, double b) => Math.Abs(a - b) < 1e-9;
}
