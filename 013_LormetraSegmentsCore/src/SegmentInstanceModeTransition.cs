/*
 * Decides whether a type's placed instances have diverged, and moves length, paint and image
 * values between a segment type and its instances when the inheritance mode changes. The
 * HasDistinct checks resolve each instance's effective value through the SegmentEffective
 * resolvers and compare it with the first instance's value, but only in unique mode.
 * Shared-to-unique writes one value set onto every instance. Unique-to-shared takes the
 * earliest-created instance, copies its resolved values into a new shared-mode definition and
 * writes them onto every instance. The ResolveMarkChange methods move a segment to another type
 * and keep its resolved values only when the target type is in unique mode.
 */
using System.Linq;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

/// <summary>
/// Restores a segment required instance values to the single length and paint values shared by a segment type.
/// </summary>
public static class SegmentInstanceModeTransition
{
    /// <summary>
    /// Lengths closer than this are treated as equal, so 10.0 and 10.0000000005 match while 10.0
    /// and 10.000001 do not; colors use exact channel comparison instead.
    /// </summary>
    private const double ToleranceFeet = 0.000000001;

    public static bool HasDistinctInstanceLengths(IReadOnlyList<Segment> instances, SegmentDefinition definition)
    {
        // Shared-mode types report no divergence whatever the instances hold, and an empty or
        // single-instance list cannot differ from itself.
        if (definition.LengthInheritanceMode != LengthInheritanceMode.Unique) return false;
        if (instances.Count <= 1) return false;

        // Each instance is compared only with the first one, so the first mismatch ends the scan
        // with true.
        var first = SegmentEffectiveLength.Resolve(instances[0], definition);
        for (var index = 1; index < instances.Count; index++)
        {
            var length = SegmentEffectiveLength.Resolve(instances[index], definition);
            if (!AreEqual(length, first)) return true;
        }

        return false;
    }

    public static bool HasDistinctInstanceColors(IReadOnlyList<Segment> instances, SegmentDefinition definition)
    {
        if (definition.LengthInheritanceMode != LengthInheritanceMode.Unique) return false;
        if (instances.Count <= 1) return false;

        var firstRal = SegmentEffectiveRal.Resolve(instances[0], definition);
        var firstColor = SegmentEffectiveConstructionColor.Resolve(instances[0], definition);
        for (var index = 1; index < instances.Count; index++)
        {
            var ral = SegmentEffectiveRal.Resolve(instances[index], definition);
            var color = SegmentEffectiveConstructionColor.Resolve(instances[index], definition);
            // The list counts as diverged when a RAL code differs under ordinal, case-sensitive
            // comparison or when any R, G or B channel differs.
            if (!string.Equals(ral, firstRal, StringComparison.Ordinal)
                || !AreEqual(color, firstColor)) return true;
        }

        return false;
    }

    public static bool HasDistinctInstanceImages(IReadOnlyList<Segment> instances, SegmentDefinition definition)
    {
        if (definition.LengthInheritanceMode != LengthInheritanceMode.Unique) return false;
        if (instances.Count <= 1) return false;

        var first = SegmentEffectiveImage.Resolve(instances[0], definition);
        for (var index = 1; index < instances.Count; index++)
        {
            var image = SegmentEffectiveImage.Resolve(instances[index], definition);
            // Image equality is left to SegmentImagePath.AreEqual rather than plain string
            // comparison.
            if (!SegmentImagePath.AreEqual(first, image)) return true;
        }

        return false;
    }

    /// <summary>
    /// Short-circuits in length, paint, image order, so later checks run only when the earlier ones
    /// find no difference.
    /// </summary>
    public static bool HasDistinctInstanceValues(IReadOnlyList<Segment> instances, SegmentDefinition definition)
        => HasDistinctInstanceLengths(instances, definition)
            || HasDistinctInstanceColors(instances, definition)
            || HasDistinctInstanceImages(instances, definition);

    /// <summary>
    /// Applies one shared value to every instance when changing from shared to unique mode.
    /// </summary>
    public static IReadOnlyList<Segment> ApplySharedToUnique(
        IReadOnlyList<Segment> instances,
        SegmentDefinition definition)
        => ApplySharedToUnique(
            instances,
            definition.Dimensions.Length,
            definition.RalCode,
            definition.ConstructionColor,
            definition.ImagePath);

    /// <summary>
    /// Sets length and paint only; each instance keeps its image path, unlike the five-argument
    /// overload.
    /// </summary>
    public static IReadOnlyList<Segment> ApplySharedToUnique(
        IReadOnlyList<Segment> instances,
        double lengthFeet,
        string ralCode,
        SegmentColor constructionColor)
        => instances
            .Select(segment => segment.WithLength(lengthFeet).WithPaint(ralCode, constructionColor))
            .ToList();

    /// <summary>
    /// Writes the given image path onto every instance, including null when none is given.
    /// </summary>
    public static IReadOnlyList<Segment> ApplySharedToUnique(
        IReadOnlyList<Segment> instances,
        double lengthFeet,
        string ralCode,
        SegmentColor constructionColor,
        string? imagePath)
        => instances
            .Select(segment => segment
                .WithLength(lengthFeet)
                .WithPaint(ralCode, constructionColor)
                .WithImagePath(imagePath))
            .ToList();

    /// <summary>
    /// Applies the first created instance's values to the type and to every instance.
    /// </summary>
    public static SegmentDefinition ApplyUniqueToShared(
        SegmentDefinition definition,
        IReadOnlyList<Segment> instances,
        out IReadOnlyList<Segment> updatedInstances)
    {
        // Throws InvalidOperationException on an empty list, so this transition needs at least one
        // instance; all four values are resolved against the still-unique definition before it is
        // replaced.
        var source = SelectFirstCreatedInstance(instances, definition);
        var canonicalLength = SegmentEffectiveLength.Resolve(source, definition);
        var canonicalRal = SegmentEffectiveRal.Resolve(source, definition);
        var canonicalColor = SegmentEffectiveConstructionColor.Resolve(source, definition);
        var canonicalImage = SegmentEffectiveImage.Resolve(source, definition);

        // Every other property is copied unchanged; width and thickness are kept, while length,
        // image, RAL code and construction color come from the source instance and the mode
        // becomes Shared.
        var updatedDefinition = new SegmentDefinition(
            definition.Id,
            definition.Mark,
            definition.Description,
            definition.Kind,
            new Dimensions(
                canonicalLength,
                definition.Dimensions.Width,
                definition.Dimensions.Thickness),
            definition.Color,
            definition.Transparency,
            canonicalImage,
            definition.UnfoldedWidth,
            definition.ScheduleGroup,
            canonicalRal,
            canonicalColor,
            LengthInheritanceMode.Shared);
        // Every instance, the source included, receives the same four values, so the instances
        // agree with the new type's values.
        updatedInstances = instances
            .Select(segment => segment.WithLength(canonicalLength).WithPaint(canonicalRal, canonicalColor)
                .WithImagePath(canonicalImage))
            .ToList();
        return updatedDefinition;
    }

    public static Segment ResolveMarkChangeLength(
        Segment segment,
        SegmentDefinition sourceDefinition,
        SegmentDefinition targetDefinition)
    {
        // Resolved under the source type before the definition id changes, so the value reflects
        // what the segment had under that type.
        var effectiveLength = SegmentEffectiveLength.Resolve(segment, sourceDefinition);
        if (targetDefinition.LengthInheritanceMode == LengthInheritanceMode.Unique)
            // Mark reassignment between unique-mode definitions retains instance length overrides.
            return segment.WithDefinitionId(targetDefinition.Id).WithLength(effectiveLength);

        // Shared target mode discards instance overrides.
        return segment.WithDefinitionId(targetDefinition.Id).WithLength(targetDefinition.Dimensions.Length);
    }

    public static Segment ResolveMarkChangeImage(
        Segment segment,
        SegmentDefinition sourceDefinition,
        SegmentDefinition targetDefinition)
    {
        // Same rule as for length: a unique-mode target keeps the image resolved under the source
        // type, and a shared-mode target takes the target type's image path, which may be null.
        var effectiveImage = SegmentEffectiveImage.Resolve(segment, sourceDefinition);
        if (targetDefinition.LengthInheritanceMode == LengthInheritanceMode.Unique)
            return segment.WithDefinitionId(targetDefinition.Id).WithImagePath(effectiveImage);

        return segment.WithDefinitionId(targetDefinition.Id).WithImagePath(targetDefinition.ImagePath);
    }

    public static Segment ResolveMarkChangePaint(
        Segment segment,
        SegmentDefinition sourceDefinition,
        SegmentDefinition targetDefinition)
    {
        // Both paint parts are resolved under the source type; a unique-mode target keeps them on
        // the segment, and otherwise the segment takes the target type's RAL code and construction
        // color.
        var effectiveRal = SegmentEffectiveRal.Resolve(segment, sourceDefinition);
        var effectiveColor = SegmentEffectiveConstructionColor.Resolve(segment, sourceDefinition);
        if (targetDefinition.LengthInheritanceMode == LengthInheritanceMode.Unique)
        {
            return segment
                .WithDefinitionId(targetDefinition.Id)
                .WithPaint(effectiveRal, effectiveColor);
        }

        if (string.Equals(effectiveRal, targetDefinition.RalCode, StringComparison.Ordinal)
            && AreEqual(effectiveColor, targetDefinition.ConstructionColor))
        {
            return segment.WithDefinitionId(targetDefinition.Id)
                .WithPaint(targetDefinition.RalCode, targetDefinition.ConstructionColor);
        }

        return segment
            .WithDefinitionId(targetDefinition.Id)
            .WithPaint(targetDefinition.RalCode, targetDefinition.ConstructionColor);
    }

    public static bool MarkChangeRequiresLengthConfirmation(
        Segment segment,
        SegmentDefinition sourceDefinition,
        SegmentDefinition targetDefinition)
    {
        // Only a shared-mode target forces its own length onto the segment; e.g. an effective 12.5
        // ft moving to a shared type of 12 ft returns true, while 12 ft returns false.
        if (targetDefinition.LengthInheritanceMode != LengthInheritanceMode.Shared) return false;

        var target = targetDefinition.Dimensions.Length;
        var effective = SegmentEffectiveLength.Resolve(segment, sourceDefinition);
        return !AreEqual(effective, target);
    }

    public static double SelectFirstCreatedLength(IReadOnlyList<Segment> instances, SegmentDefinition definition)
    {
        // An empty list falls back to the type's own length instead of throwing as
        // SelectFirstCreatedInstance would.
        if (instances.Count == 0) return definition.Dimensions.Length;

        return SegmentEffectiveLength.Resolve(SelectFirstCreatedInstance(instances, definition), definition);
    }

    public static Segment SelectFirstCreatedInstance(
        IReadOnlyList<Segment> instances,
        SegmentDefinition definition)
    {
        if (instances.Count == 0)
        {
            throw new InvalidOperationException(Strings.ErrorNoSegmentInstancesForUniqueLengthTransition);
        }

        // The earliest CreatedAtUtc wins, and Id breaks ties so instances created at the same
        // instant still give a fixed choice.
        return instances
            .OrderBy(segment => segment.CreatedAtUtc)
            .ThenBy(segment => segment.Id)
            .First();
    }

    /// <summary>
    /// Compares only the R, G and B channels, with no tolerance.
    /// </summary>
    private static bool AreEqual(SegmentColor a, SegmentColor b)
        => a.R == b.R && a.G == b.G && a.B == b.B;

    private static bool AreEqual(double a, double b)
        => Math.Abs(a - b) < ToleranceFeet;
}
