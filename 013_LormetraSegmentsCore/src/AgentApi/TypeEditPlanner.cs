/*
 * Plans an edit to a segment type definition and reports what would change, without applying it.
 * Plan checks its arguments, finds the target definition by id and/or mark, checks that the
 * resulting mark is unique, and merges the input over the target's current values into a
 * SegmentDefinitionEditRequest. BuildDeltas then diffs target and request into formatted field
 * deltas. For Unique-length types edited for all instances, CountInstanceImpact counts the linked
 * segments whose length or paint would change. Each early exit returns a TypeEditPlan carrying an
 * outcome code and only the data gathered up to that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.AgentApi;

/// <summary>
/// Pure planner for <c>type edit</c>: resolves a definition target, merges edit input,
/// and computes field deltas plus optional shared-length instance impact.
/// </summary>
public static class TypeEditPlanner
{
    /// <summary>
    /// Absolute tolerance used by DoubleEquals for every dimension comparison, so 1.0 and 1.0 +
    /// 1e-10 count as equal.
    /// </summary>
    private const double ToleranceFeet = 1e-9;

    /// <summary>
    /// Plans a type edit without mutating the model.
    /// </summary>
    /// <param name="catalog">Segment type catalog.</param>
    /// <param name="allSegments">All segments for instance-impact counting.</param>
    /// <param name="input">Edit input from the agent facade.</param>
    /// <param name="units">Model display units for delta formatting.</param>
    public static TypeEditPlan Plan(
        IReadOnlyList<SegmentDefinition> catalog,
        IReadOnlyList<Segment> allSegments,
        TypeEditInput input,
        AgentUnits units)
    {
        if (catalog == null)
            throw new ArgumentNullException(nameof(catalog));
        if (allSegments == null)
            throw new ArgumentNullException(nameof(allSegments));
        if (input == null)
            throw new ArgumentNullException(nameof(input));
        if (units == null)
            throw new ArgumentNullException(nameof(units));

        // When no definition matches, the plan carries no target or request, and both counts are
        // zero.
        var target = ResolveTarget(catalog, input.TypeId, input.Mark);
        if (target == null)
        {
            return new TypeEditPlan(TypeEditOutcome.TypeNotFound, null, null,
                Array.Empty<TypeFieldDelta>(), false, 0, 0);
        }

        // A blank NewMark keeps the current mark. Any other value is trimmed before the uniqueness
        // check, so " A1 " is tested as "A1".
        var newMark = string.IsNullOrWhiteSpace(input.NewMark)
            ? target.Mark
            : input.NewMark.Trim();
        // This plan keeps the resolved target but has no request, because the merge never runs.
        if (!SegmentDefinitionMarkRules.IsUnique(newMark, target.Id, catalog))
        {
            return new TypeEditPlan(TypeEditOutcome.MarkAlreadyUsed, target, null,
                Array.Empty<TypeFieldDelta>(), false, 0, 0,
                $"Mark '{newMark}' is already used by another segment type.");
        }

        // Linked segments are those whose DefinitionId equals the target's id. Their count is
        // reported even on the NotApplicable path.
        var linkedSegments = allSegments.Where(s => s.DefinitionId == target.Id).ToList();
        var request = BuildRequest(target, newMark, input);
        var deltas = BuildDeltas(target, request, units);

        // Construction colour is not diffed on its own. A request that differs only in colour,
        // with the same RAL code, therefore ends here as NotApplicable.
        if (deltas.Count == 0)
        {
            return new TypeEditPlan(TypeEditOutcome.NotApplicable, target, null,
                deltas, false, linkedSegments.Count, 0,
                $"Segment type '{target.Mark}' already has these values.");
        }

        // Shared-length types always apply to every instance; Unique types do so only when
        // the input asks for it. This must match the scope rule in BuildRequest.
        var applyToAll = target.LengthInheritanceMode != LengthInheritanceMode.Unique
                         || input.ApplyToAllInstances;
        // This is non-zero only for a Unique type with applyToAll set, because of the scope guard
        // in CountInstanceImpact.
        var impact = CountInstanceImpact(target, request, linkedSegments);

        return new TypeEditPlan(TypeEditOutcome.Ready, target, request, deltas,
            applyToAll, linkedSegments.Count, impact);
    }

    /// <summary>
    /// The id takes priority over the mark. When both are given, the trimmed mark must match the
    /// found definition case-insensitively, or the result is null. With no id and a blank mark the
    /// result is also null.
    /// </summary>
    private static SegmentDefinition ResolveTarget(
        IReadOnlyList<SegmentDefinition> catalog,
        Guid? typeId,
        string mark)
    {
        if (typeId.HasValue)
        {
            var byId = catalog.FirstOrDefault(d => d.Id == typeId.Value);
            if (byId == null)
                return null;
            if (!string.IsNullOrWhiteSpace(mark)
                && !string.Equals(byId.Mark, mark.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return byId;
        }

        return string.IsNullOrWhiteSpace(mark)
            ? null
            : SegmentDefinitionCatalogLookup.FindByMark(mark, catalog);
    }

    private static SegmentDefinitionEditRequest BuildRequest(
        SegmentDefinition target,
        string mark,
        TypeEditInput input)
    {
        // HasDescription separates "not supplied" (keep the current value) from "supplied but
        // blank" (clear to null). The same pattern applies to UnfoldedWidth.
        var description = input.HasDescription
            ? (string.IsNullOrWhiteSpace(input.Description) ? null : input.Description.Trim())
            : target.Description;

        var unfoldedWidth = input.HasUnfoldedWidth
            ? (string.IsNullOrWhiteSpace(input.UnfoldedWidth) ? null : input.UnfoldedWidth.Trim())
            : target.UnfoldedWidth;

        // A null ScheduleGroup keeps the target's group. Any non-null value, including an empty
        // one, goes through NormalizeScheduleGroup.
        var scheduleGroup = input.ScheduleGroup == null
            ? target.ScheduleGroup
            : SegmentDefinition.NormalizeScheduleGroup(input.ScheduleGroup);

        // A blank RAL code keeps both the code and the colour. A non-blank code is normalized, but
        // the colour changes only when TryGetRgb finds an RGB for it. Otherwise the new code is
        // paired with the old colour.
        var ralCode = target.RalCode;
        var constructionColor = target.ConstructionColor;
        if (!string.IsNullOrWhiteSpace(input.RalCode))
        {
            ralCode = RalColorLookup.NormalizeCode(input.RalCode);
            if (RalColorLookup.TryGetRgb(ralCode, out var rgb))
                constructionColor = rgb;
        }

        // Each dimension left null falls back to the target's current value, so an input with only
        // a length keeps the width and thickness.
        var dimensions = new Dimensions(
            input.LengthFeet ?? target.Dimensions.Length,
            input.WidthFeet ?? target.Dimensions.Width,
            input.ThicknessFeet ?? target.Dimensions.Thickness);

        // Same rule as applyToAll in Plan. Only a Unique type edited without
        // ApplyToAllInstances gets DefaultOnly.
        var lengthScope = target.LengthInheritanceMode != LengthInheritanceMode.Unique
                          || input.ApplyToAllInstances
            ? LengthEditScope.AllInstances
            : LengthEditScope.DefaultOnly;

        // Transparency and image path are carried over unchanged from the target.
        return new SegmentDefinitionEditRequest(
            target.Id,
            mark,
            description,
            dimensions,
            target.Transparency,
            target.ImagePath,
            false,
            unfoldedWidth,
            scheduleGroup,
            ralCode,
            constructionColor,
            null,
            lengthScope);
    }

    /// <summary>
    /// Deltas are built in a fixed field order. The mark uses an ordinal comparison, so a case-only
    /// rename such as "a1" to "A1" yields a delta, even though ResolveTarget matches marks
    /// case-insensitively.
    /// </summary>
    private static List<TypeFieldDelta> BuildDeltas(
        SegmentDefinition target,
        SegmentDefinitionEditRequest request,
        AgentUnits units)
    {
        var deltas = new List<TypeFieldDelta>();

        if (!string.Equals(target.Mark, request.Mark, StringComparison.Ordinal))
            deltas.Add(new TypeFieldDelta("mark", target.Mark, request.Mark));

        // Null, empty and whitespace descriptions all map to "(none)", so switching between them
        // produces no delta.
        var targetDesc = string.IsNullOrWhiteSpace(target.Description) ? "(none)" : target.Description;
        var requestDesc = string.IsNullOrWhiteSpace(request.Description) ? "(none)" : request.Description;
        if (!string.Equals(targetDesc, requestDesc, StringComparison.Ordinal))
            deltas.Add(new TypeFieldDelta("description", targetDesc, requestDesc));

        if (!DoubleEquals(target.Dimensions.Length, request.Dimensions.Length))
        {
            // Values are formatted in the model's display units, while the comparison itself stays
            // in feet.
            deltas.Add(new TypeFieldDelta("length",
                units.FormatValue(target.Dimensions.Length),
                units.FormatValue(request.Dimensions.Length)));
        }

        if (!DoubleEquals(target.Dimensions.Width, request.Dimensions.Width))
        {
            deltas.Add(new TypeFieldDelta("width",
                units.FormatValue(target.Dimensions.Width),
                units.FormatValue(request.Dimensions.Width)));
        }

        if (!DoubleEquals(target.Dimensions.Thickness, request.Dimensions.Thickness))
        {
            deltas.Add(new TypeFieldDelta("thickness",
                units.FormatValue(target.Dimensions.Thickness),
                units.FormatValue(request.Dimensions.Thickness)));
        }

        var targetUnfolded = target.UnfoldedWidth ?? "(none)";
        var requestUnfolded = request.UnfoldedWidth ?? "(none)";
        if (!string.Equals(targetUnfolded, requestUnfolded, StringComparison.Ordinal))
            deltas.Add(new TypeFieldDelta("unfoldedWidth", targetUnfolded, requestUnfolded));

        // These null fallbacks mean a null request value never shows up as a change.
        var requestGroup = request.ScheduleGroup ?? target.ScheduleGroup;
        if (!string.Equals(target.ScheduleGroup, requestGroup, StringComparison.Ordinal))
            deltas.Add(new TypeFieldDelta("scheduleGroup", target.ScheduleGroup, requestGroup));

        var requestRal = request.RalCode ?? target.RalCode;
        if (!string.Equals(target.RalCode, requestRal, StringComparison.Ordinal))
            deltas.Add(new TypeFieldDelta("ralCode", target.RalCode, requestRal));

        return deltas;
    }

    /// <summary>
    /// This counts linked segments whose stored length or paint differs from the requested values.
    /// It stops early with zero when the scope does not apply or no segments are linked.
    /// </summary>
    private static int CountInstanceImpact(
        SegmentDefinition target,
        SegmentDefinitionEditRequest request,
        List<Segment> linkedSegments)
    {
        // Impact is counted only for Unique types edited for all instances. Shared-length
        // types and placed-only edits always report zero here.
        if (target.LengthInheritanceMode != LengthInheritanceMode.Unique
            || request.LengthEditScope != LengthEditScope.AllInstances
            || linkedSegments.Count == 0)
        {
            return 0;
        }

        // Length and paint are compared against reference values resolved by the edit-context
        // helpers, not against the target. If the request matches both references, nothing is
        // counted.
        var editContextLength = SegmentLengthEditContext.ResolveEditContextLength(
            target,
            LengthInheritanceMode.Unique,
            request,
            linkedSegments);
        var (editContextRal, editContextColor) = SegmentPaintEditContext.ResolveEditContextPaint(
            target,
            LengthInheritanceMode.Unique,
            request,
            linkedSegments);
        var lengthChanged = !DoubleEquals(request.Dimensions.Length, editContextLength);
        var requestRal = request.RalCode ?? target.RalCode;
        var requestColor = request.ConstructionColor ?? target.ConstructionColor;
        var paintChanged = !string.Equals(requestRal, editContextRal, StringComparison.Ordinal)
                           || !ColorEquals(requestColor, editContextColor);
        if (!lengthChanged && !paintChanged)
            return 0;

        // Each segment is counted at most once, even when both length and paint differ. Example:
        // the context length is 10 and the new length is 12. Segments of 10, 12 and 12 give a
        // count of 1, since only the first differs.
        var count = 0;
        foreach (var segment in linkedSegments)
        {
            // A segment's length matters only when the length changed overall. The same holds for
            // paint below, so a segment with a stray colour is not counted by a length-only edit.
            var lengthDiffers = lengthChanged && !DoubleEquals(segment.Length, request.Dimensions.Length);
            var paintDiffers = paintChanged
                               && (!string.Equals(segment.RalCode, requestRal, StringComparison.Ordinal)
                                   || !ColorEquals(segment.ConstructionColor, requestColor));
            if (lengthDiffers || paintDiffers)
                count++;
        }

        return count;
    }

    private static bool DoubleEquals(double left, double right)
        => Math.Abs(left - right) < ToleranceFeet;

    /// <summary>
    /// Only the R, G and B channels are compared.
    /// </summary>
    private static bool ColorEquals(SegmentColor left, SegmentColor right)
        => left.R == right.R && left.G == right.G && left.B == right.B;
}
