/*
 * Holds the values entered for a segment type and compares them with a saved SegmentDefinition,
 * either as stored or as resolved for one segment's effective length and RAL code. Strings are
 * compared ordinally, with a null description or unfolded width treated as empty, and the three
 * dimensions are compared within an absolute tolerance. Two narrower checks share a comparison of
 * every field except length and RAL, so a caller can tell an edit confined to length, or to
 * colour, from a broader one. TryToDimensions turns the three numbers into a Dimensions value and
 * reports a range failure as false instead of throwing.
 */
using System;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

public record struct SegmentParameterValues(
    string Mark,
    string? Description,
    double Length,
    double Width,
    double Thickness,
    string? UnfoldedWidth = null,
    string ScheduleGroup = SegmentDefinition.DefaultScheduleGroup,
    string RalCode = SegmentDefinition.DefaultRalCode)
{
    /// <summary>
    /// Absolute tolerance in feet: 2.0 and 2.0000000005 match, while 2.0 and 2.000001 do not.
    /// </summary>
    private const double ToleranceFeet = 1e-9;

    /// <summary>
    /// With no segment, the definition's own stored length and RAL code are used instead of
    /// per-segment effective values.
    /// </summary>
    public bool Matches(SegmentDefinition definition) =>
        Matches(segment: null, definition);

    public bool Matches(Segment? segment, SegmentDefinition definition)
    {
        var definitionDescription = definition.Description ?? string.Empty;
        var definitionUnfoldedWidth = definition.UnfoldedWidth ?? string.Empty;
        var formUnfoldedWidth = UnfoldedWidth ?? string.Empty;
        // With a segment, length is compared against the effective length from
        // SegmentEffectiveLength, so a segment with its own length can match a form that differs
        // from the definition's stored length.
        var definitionLength = segment is null
            ? definition.Dimensions.Length
            : SegmentEffectiveLength.Resolve(segment, definition);
        var definitionRalCode = segment is null
            ? definition.RalCode
            : SegmentEffectiveRal.Resolve(segment, definition);

        // Only the form's RAL code goes through NormalizeRalCode, and the definition side is
        // compared as resolved; Mark and ScheduleGroup get no null-to-empty mapping and must match
        // exactly.
        return string.Equals(Mark, definition.Mark, StringComparison.Ordinal)
               && string.Equals(Description ?? string.Empty, definitionDescription, StringComparison.Ordinal)
               && ApproximatelyEqual(Length, definitionLength)
               && ApproximatelyEqual(Width, definition.Dimensions.Width)
               && ApproximatelyEqual(Thickness, definition.Dimensions.Thickness)
               && string.Equals(formUnfoldedWidth, definitionUnfoldedWidth, StringComparison.Ordinal)
               && string.Equals(ScheduleGroup, definition.ScheduleGroup, StringComparison.Ordinal)
               && string.Equals(SegmentDefinition.NormalizeRalCode(RalCode), definitionRalCode, StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns <c>true</c> when the length field diverged from the saved definition's effective
    /// length while all other fields except the RAL code match. Used to decide whether a type edit
    /// should prompt for instance-scope length overrides.
    /// </summary>
    public bool IsLengthOnlyChange(Segment segment, SegmentDefinition definition)
    {
        var definitionLength = SegmentEffectiveLength.Resolve(segment, definition);
        // A differing RAL is ignored here, so a form that changes both length and colour still
        // counts as a length-only change.
        return !ApproximatelyEqual(Length, definitionLength)
               && MatchesExceptLengthAndRal(definition);
    }

    /// <summary>
    /// Returns <c>true</c> when only the RAL code diverged from the saved definition's
    /// effective RAL. Used by the type-edit prompt to offer instance-scope RAL overrides.
    /// </summary>
    public bool IsColorOnlyChange(Segment segment, SegmentDefinition definition)
    {
        var definitionRal = SegmentEffectiveRal.Resolve(segment, definition);

        var normalizedFormRal = SegmentDefinition.NormalizeRalCode(RalCode);
        // An unchanged RAL rules out a colour-only change before any other field is checked.
        if (string.Equals(normalizedFormRal, definitionRal, StringComparison.Ordinal))
        {
            return false;
        }

        // Length is checked against the segment's effective length, not the definition's stored
        // length.
        return MatchesExceptLengthAndRal(definition)
               && ApproximatelyEqual(Length, SegmentEffectiveLength.Resolve(segment, definition));
    }

    public bool TryToDimensions(out Dimensions dimensions)
    {
        try
        {
            // The Dimensions constructor signals rejected values with ArgumentOutOfRangeException;
            // that case becomes false with a default value, and any other exception still
            // propagates.
            dimensions = new Dimensions(Length, Width, Thickness);
            return true;
        }
        catch (ArgumentOutOfRangeException)
        {
            dimensions = default;
            return false;
        }
    }

    /// <summary>
    /// A mark made only of whitespace counts as invalid.
    /// </summary>
    public bool IsMarkValid => !string.IsNullOrWhiteSpace(Mark);

    /// <summary>
    /// Shared by both narrow checks; its field list has to stay in step with Matches, or an edit to
    /// a field missing here would be reported as length-only or colour-only.
    /// </summary>
    private bool MatchesExceptLengthAndRal(SegmentDefinition definition)
    {
        var definitionDescription = definition.Description ?? string.Empty;
        var definitionUnfoldedWidth = definition.UnfoldedWidth ?? string.Empty;
        var formUnfoldedWidth = UnfoldedWidth ?? string.Empty;
        return string.Equals(Mark, definition.Mark, StringComparison.Ordinal)
               && string.Equals(Description ?? string.Empty, definitionDescription, StringComparison.Ordinal)
               && ApproximatelyEqual(Width, definition.Dimensions.Width)
               && ApproximatelyEqual(Thickness, definition.Dimensions.Thickness)
               && string.Equals(formUnfoldedWidth, definitionUnfoldedWidth, StringComparison.Ordinal)
               && string.Equals(ScheduleGroup, definition.ScheduleGroup, StringComparison.Ordinal);
    }

    private static bool ApproximatelyEqual(double left, double right) =>
        Math.Abs(left - right) < ToleranceFeet;
}
