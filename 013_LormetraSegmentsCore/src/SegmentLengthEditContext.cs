using System.Collections.Generic;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core;

/// <summary>
/// Resolves the length shown in the edit screen when a definition's length inheritance mode is edited.
/// </summary>
public static class SegmentLengthEditContext
{
    /// <summary>
    /// For a <c>Shared</c> target: the catalog length. Otherwise the group-edit preview length
    /// when given, else the shared instance length when all instances agree, else the catalog length.
    /// </summary>
    public static double ResolveEditContextLength(
        SegmentDefinition currentDefinition,
        LengthInheritanceMode targetMode,
        SegmentDefinitionEditRequest request,
        IReadOnlyList<Segment> instances)
    {
        if (targetMode == LengthInheritanceMode.Shared)
            return currentDefinition.Dimensions.Length;

        // A stored preview wins only for scoped group edits; all-instances and default-only scopes
        // ignore it.
        if (request.LengthEditScope is not (LengthEditScope.AllInstances or LengthEditScope.DefaultOnly) &&
            request.PreviousLengthForGroupEdit is { } preview)
        {
            return preview;
        }

        // Evaluates instance lengths as if the definition were Unique, so
        // instance-specific lengths are compared rather than the catalog value.
        var projected = currentDefinition.LengthInheritanceMode == LengthInheritanceMode.Unique
            ? currentDefinition
            : currentDefinition.With(null, null, null, null, null, null, null, null, null, null, LengthInheritanceMode.Unique);

        // With no instances, or lengths that differ, the catalog length is shown.
        return instances.Count > 0 && !SegmentLengthModeTransition.HasDistinctInstanceLengths(instances, projected)
            ? SegmentEffectiveLength.Resolve(instances[0], projected)
            : currentDefinition.Dimensions.Length;
    }
}
