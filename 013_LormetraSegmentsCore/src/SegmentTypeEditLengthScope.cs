namespace Lormetra.Segments.Core;

using System;
using System.Collections.Generic;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;

/// <summary>
/// Resolves which length-edit scope to use after the UI applies the segment-type edit.
/// </summary>
public static class SegmentTypeEditLengthScope
{
    /// <summary>
    /// Unique length off: shared type definition + all edited instances.
    /// One targeted instance with unique on: that instance only.
    /// Multi-select with unique on: linked length group (unique-to-unique only).
    /// No loaded selection with Default saves: Default family only.
    /// </summary>
    public static LengthEditScope Resolve(
        bool isUniqueLengthEnabled,
        IReadOnlyList<Guid>? targetSegmentIds,
        LengthInheritanceMode loadedLengthInheritanceMode)
    {
        // With unique length off, an edit always applies to the shared type and all of its
        // instances.
        if (!isUniqueLengthEnabled)
            return LengthEditScope.AllInstances;

        // An empty list and a null list are handled the same way, both falling through to the
        // inheritance-mode checks.
        if (targetSegmentIds != null && targetSegmentIds.Count == 1)
            return LengthEditScope.SingleInstance;

        if (targetSegmentIds != null && targetSegmentIds.Count > 1)
            return LengthEditScope.LengthGroup;

        if (loadedLengthInheritanceMode == LengthInheritanceMode.Unique)
            return LengthEditScope.DefaultOnly;

        // Unique length on with no targets and a non-Default mode falls back to all instances.
        return LengthEditScope.AllInstances;
    }

    public static bool UsesInstanceEditTargets(LengthEditScope scope) =>
        scope is LengthEditScope.SingleInstance or LengthEditScope.LengthGroup;

    public static bool RequiresUniqueToSharedConfirmation(
        LengthInheritanceMode loadedLengthInheritanceMode,
        bool isUniqueLengthEnabled)
    {
        // A confirmation is needed only when a Default-mode type is being edited with unique
        // length turned off.
        return loadedLengthInheritanceMode == LengthInheritanceMode.Unique
            && !isUniqueLengthEnabled;
    }
}
