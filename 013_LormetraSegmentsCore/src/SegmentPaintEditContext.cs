/*
 * Picks the RAL code and construction color that a segment type edit treats as the current paint,
 * based on the mode being moved to, the edit scope and the paint already on the type's instances.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

public static class SegmentPaintEditContext
{
    /// <summary>
    /// Supplies the type's paint when changing to shared mode and the previous group paint for segment-scoped edits.
    /// </summary>
    public static (string RalCode, SegmentColor ConstructionColor) ResolveEditContextPaint(
        SegmentDefinition currentDefinition,
        LengthInheritanceMode targetMode,
        SegmentDefinitionEditRequest request,
        IReadOnlyList<Segment> instances)
    {
        // Moving to shared mode uses the type's own paint, whatever the instances hold.
        if (targetMode == LengthInheritanceMode.Shared)
            return (currentDefinition.RalCode, currentDefinition.ConstructionColor);

        // Group and single-instance edits use the caller-supplied previous paint only when both
        // RAL and color are present; if either is missing, the instance-based rules below apply.
        if (request.LengthEditScope is LengthEditScope.LengthGroup or LengthEditScope.SingleInstance
            && request.PreviousRalForGroupEdit is { } previousRal
            && request.PreviousConstructionColorForGroupEdit is { } previousColor)
        {
            return (previousRal, previousColor);
        }

        // HasDistinctInstanceColors returns false for any non-unique type, so a shared type is
        // viewed as unique here to make the instance comparison actually run.
        var currentDefinitionForResolution = currentDefinition.LengthInheritanceMode != LengthInheritanceMode.Unique
            ? currentDefinition.With(lengthInheritanceMode: LengthInheritanceMode.Unique)
            : currentDefinition;

        if (instances.Count > 0
            && !SegmentInstanceModeTransition.HasDistinctInstanceColors(
                instances,
                currentDefinitionForResolution))
        {
            // Uniform instance paint is kept as the current paint.
            var segment = instances[0];
            return (
                SegmentEffectiveRal.Resolve(segment, currentDefinitionForResolution),
                SegmentEffectiveConstructionColor.Resolve(segment, currentDefinitionForResolution));
        }

        // Reached when there are no instances or when the instances' paint has diverged.
        return (currentDefinition.RalCode, currentDefinition.ConstructionColor);
    }
}
