/*
 * Forwards each call unchanged to SegmentInstanceModeTransition, exposing its length checks, the
 * shared-to-unique and unique-to-shared transitions and the mark-change length helpers, and holds
 * no state of its own.
 */
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core;

/// <summary>
/// Legacy wrappers for length transitions remain available, but mode changes use
/// <see cref="SegmentInstanceModeTransition"/>.
/// </summary>
public static class SegmentLengthModeTransition
{
    public static bool HasDistinctInstanceLengths(IReadOnlyList<Segment> instances, SegmentDefinition definition)
        => SegmentInstanceModeTransition.HasDistinctInstanceLengths(instances, definition);

    public static IReadOnlyList<Segment> ApplySharedToUnique(
        IReadOnlyList<Segment> instances,
        SegmentDefinition definition)
        => SegmentInstanceModeTransition.ApplySharedToUnique(instances, definition);

    /// <summary>
    /// Calls the four-argument overload with the SegmentDefinition default RAL code and
    /// construction color, so besides setting every instance to lengthFeet it overwrites each
    /// instance's paint with those defaults and leaves image paths untouched.
    /// </summary>
    public static IReadOnlyList<Segment> ApplySharedToUnique(
        IReadOnlyList<Segment> instances,
        double lengthFeet)
        => SegmentInstanceModeTransition.ApplySharedToUnique(
            instances,
            lengthFeet,
            SegmentDefinition.DefaultRalCode,
            SegmentDefinition.DefaultConstructionColor);

    /// <summary>
    /// The forwarded call throws InvalidOperationException for an empty list and moves paint and
    /// image to the new shared type as well as length.
    /// </summary>
    public static SegmentDefinition ApplyUniqueToShared(
        SegmentDefinition definition,
        IReadOnlyList<Segment> instances,
        out IReadOnlyList<Segment> updatedInstances)
        => SegmentInstanceModeTransition.ApplyUniqueToShared(definition, instances, out updatedInstances);

    public static Segment ResolveMarkChangeLength(
        Segment segment,
        SegmentDefinition sourceDefinition,
        SegmentDefinition targetDefinition)
        => SegmentInstanceModeTransition.ResolveMarkChangeLength(
            segment,
            sourceDefinition,
            targetDefinition);

    public static bool MarkChangeRequiresLengthConfirmation(
        Segment segment,
        SegmentDefinition sourceDefinition,
        SegmentDefinition targetDefinition)
        => SegmentInstanceModeTransition.MarkChangeRequiresLengthConfirmation(
            segment,
            sourceDefinition,
            targetDefinition);

    /// <summary>
    /// Returns the type's own length for an empty list rather than throwing.
    /// </summary>
    public static double SelectFirstCreatedLength(
        IReadOnlyList<Segment> instances,
        SegmentDefinition definition)
        => SegmentInstanceModeTransition.SelectFirstCreatedLength(instances, definition);
}
