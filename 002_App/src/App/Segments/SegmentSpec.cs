/*
 * Holds a catalogue entry's code, description, dimensions, unfolded width, family and finish code,
 * and compares it against a SegmentProfile. MatchesWithSegment checks every field; when a Segment2
 * is supplied, length and finish come from LengthResolver and LabelResolver instead of the
 * profile. CanAcceptPiece and CanAcceptUnfolded reuse a shared field check but require the length
 * or the finish to differ. Value equality and hashing compare the raw fields exactly, unlike the
 * tolerant profile matching.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;

namespace App.Segments;

/// <summary>
/// Catalogue description of a segment: code, text, dimensions, family and finish.
/// </summary>
public struct SegmentSpec : IEquatable<SegmentSpec>
{
    /// <summary>
    /// Doubles within this distance count as equal in profile matching, so 2.0 and 2.0000000005
    /// match; Equals does not use this tolerance.
    /// </summary>
    private const double ToleranceFeet = 1e-09;

    private string _code;
    private string _description;
    private double _length;
    private double _width;
    private double _thickness;
    private string _unfoldedWidth;
    private string _family;
    private string _finishCode;

    /// <summary>
    /// Fields are stored as given, with no validation. family and finishCode fall back to defaults
    /// when omitted, and unfoldedWidth may stay null.
    /// </summary>
    public SegmentSpec(string code, string description, double length, double width, double thickness, string unfoldedWidth = null, string family = "Lormetra Segments", string finishCode = "7024")
    {
        _code = code;
        _description = description;
        _length = length;
        _width = width;
        _thickness = thickness;
        _unfoldedWidth = unfoldedWidth;
        _family = family;
        _finishCode = finishCode;
    }

    public string GetCode() => _code;

    public void SetCode(string code) => _code = code;

    public string Description
    {
        get => _description;
        set => _description = value;
    }

    public double GetLength() => _length;

    public void SetLength(double length) => _length = length;

    public double GetWidth() => _width;

    public void SetWidth(double width) => _width = width;

    public double GetThickness() => _thickness;

    public void SetThickness(double thickness) => _thickness = thickness;

    public string UnfoldedWidth
    {
        get => _unfoldedWidth;
        set => _unfoldedWidth = value;
    }

    public string GetFamily() => _family;

    public void SetFamily(string family) => _family = family;

    public string GetFinishCode() => _finishCode;

    public void SetFinishCode(string finishCode) => _finishCode = finishCode;

    /// <summary>
    /// Without a segment, length is taken from the profile's Size and finish from its RalCode.
    /// </summary>
    public bool MatchesItem(SegmentProfile profile) => MatchesWithSegment(null, profile);

    public bool MatchesWithSegment(Segment2 segment, SegmentProfile profile)
    {
        // Null strings on either side become empty, so a null description or comment matches an
        // empty one.
        string caption = profile.Caption ?? string.Empty;
        string description = Description ?? string.Empty;
        string comment = profile.Comment ?? string.Empty;
        string unfoldedWidth = UnfoldedWidth ?? string.Empty;
        // Length and finish depend on whether a segment is given: without one they come straight
        // from the profile, and with one the resolvers derive them from segment and profile.
        double length = segment == null ? profile.Size().Length : LengthResolver.ResolveLength(segment, profile);
        string finishCode = segment == null ? profile.RalCode() : LabelResolver.ResolveLabel(segment, profile);

        // The stored finish code is normalized before comparison, but the profile-side finish is
        // compared as returned. Code and family are compared without null substitution.
        return string.Equals(GetCode(), profile.Mark(), StringComparison.Ordinal)
            && string.Equals(description, caption, StringComparison.Ordinal)
            && NearlyEqual(GetLength(), length)
            && NearlyEqual(GetWidth(), profile.Size().Width)
            && NearlyEqual(GetThickness(), profile.Size().Thickness)
            && string.Equals(unfoldedWidth, comment, StringComparison.Ordinal)
            && string.Equals(GetFamily(), profile.ScheduleGroup(), StringComparison.Ordinal)
            && string.Equals(SegmentProfile.NormalizeRalCode(GetFinishCode()), finishCode, StringComparison.Ordinal);
    }

    /// <summary>
    /// True when every field except length and finish matches but the resolved length differs by at
    /// least the tolerance, e.g. spec length 3.0 against a resolved 2.5.
    /// </summary>
    public bool CanAcceptPiece(Segment2 segment, SegmentProfile profile)
    {
        double length = LengthResolver.ResolveLength(segment, profile);
        return !NearlyEqual(GetLength(), length) && MatchesIgnoringLengthAndFinish(profile);
    }

    /// <summary>
    /// True when the normalized finish code differs from the resolved label while all other fields,
    /// including the resolved length, match.
    /// </summary>
    public bool CanAcceptUnfolded(Segment2 segment, SegmentProfile profile)
    {
        string label = LabelResolver.ResolveLabel(segment, profile);
        string finishCode = SegmentProfile.NormalizeRalCode(GetFinishCode());
        return !string.Equals(finishCode, label, StringComparison.Ordinal)
            && MatchesIgnoringLengthAndFinish(profile)
            && NearlyEqual(GetLength(), LengthResolver.ResolveLength(segment, profile));
    }

    /// <summary>
    /// Reports false instead of throwing when the Dimensions constructor rejects a value with
    /// ArgumentOutOfRangeException; other exceptions still propagate.
    /// </summary>
    public bool TryGetDimensions(out Dimensions dimensions)
    {
        try
        {
            dimensions = new Dimensions(GetLength(), GetWidth(), GetThickness());
            return true;
        }
        catch (ArgumentOutOfRangeException)
        {
            dimensions = default;
            return false;
        }
    }

    /// <summary>
    /// A whitespace-only code counts as missing.
    /// </summary>
    public bool HasCode() => !string.IsNullOrWhiteSpace(GetCode());

    /// <summary>
    /// Makes the same comparisons as MatchesWithSegment minus length and finish, so the two Can
    /// methods can test those separately.
    /// </summary>
    private bool MatchesIgnoringLengthAndFinish(SegmentProfile profile)
    {
        string caption = profile.Caption ?? string.Empty;
        string description = Description ?? string.Empty;
        string comment = profile.Comment ?? string.Empty;
        string unfoldedWidth = UnfoldedWidth ?? string.Empty;

        return string.Equals(GetCode(), profile.Mark(), StringComparison.Ordinal)
            && string.Equals(description, caption, StringComparison.Ordinal)
            && NearlyEqual(GetWidth(), profile.Size().Width)
            && NearlyEqual(GetThickness(), profile.Size().Thickness)
            && string.Equals(unfoldedWidth, comment, StringComparison.Ordinal)
            && string.Equals(GetFamily(), profile.ScheduleGroup(), StringComparison.Ordinal);
    }

    /// <summary>
    /// Strict less-than: a difference of exactly the tolerance is not equal.
    /// </summary>
    private static bool NearlyEqual(double first, double second) => System.Math.Abs(first - second) < ToleranceFeet;

    /// <summary>
    /// Builds the text from two StringTable prefixes, then the members, then a space (since
    /// PrintMembers returns true) and a closing brace.
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(StringTable.StringAt469());
        builder.Append(StringTable.CachedText034());
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Appends each field in declaration order followed by HasCode, each preceded by a StringTable
    /// text; a null string appends nothing.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append(StringTable.StringAt470());
        builder.Append(GetCode());
        builder.Append(StringTable.StringAt471());
        builder.Append(Description);
        builder.Append(StringTable.StringAt472());
        builder.Append(GetLength().ToString());
        builder.Append(StringTable.StringAt473());
        builder.Append(GetWidth().ToString());
        builder.Append(StringTable.StringAt474());
        builder.Append(GetThickness().ToString());
        builder.Append(StringTable.StringAt475());
        builder.Append(UnfoldedWidth);
        builder.Append(StringTable.StringAt476());
        builder.Append(GetFamily());
        builder.Append(StringTable.StringAt436());
        builder.Append(GetFinishCode());
        builder.Append(StringTable.StringAt477());
        builder.Append(HasCode().ToString());
        return true;
    }

    public static bool operator ==(SegmentSpec left, SegmentSpec right) => left.Equals(right);

    public static bool operator !=(SegmentSpec left, SegmentSpec right) => !(left == right);

    public override int GetHashCode()
    {
        // Folds each field into the hash by multiplying by this constant and adding the next
        // field's hash; unchecked lets overflow wrap instead of throwing.
        const int multiplier = -1521134295;
        unchecked
        {
            int hash = EqualityComparer<string>.Default.GetHashCode(_code);
            hash = hash * multiplier + EqualityComparer<string>.Default.GetHashCode(_description);
            hash = hash * multiplier + EqualityComparer<double>.Default.GetHashCode(_length);
            hash = hash * multiplier + EqualityComparer<double>.Default.GetHashCode(_width);
            hash = hash * multiplier + EqualityComparer<double>.Default.GetHashCode(_thickness);
            hash = hash * multiplier + EqualityComparer<string>.Default.GetHashCode(_unfoldedWidth);
            hash = hash * multiplier + EqualityComparer<string>.Default.GetHashCode(_family);
            hash = hash * multiplier + EqualityComparer<string>.Default.GetHashCode(_finishCode);
            return hash;
        }
    }

    public override bool Equals(object obj) => obj is SegmentSpec other && Equals(other);

    /// <summary>
    /// Compares fields exactly: doubles use default equality, so 1.0 and 1.0000000001 are unequal
    /// here even though NearlyEqual would match them, and strings compare ordinally.
    /// </summary>
    public bool Equals(SegmentSpec other)
    {
        return EqualityComparer<string>.Default.Equals(_code, other._code)
            && EqualityComparer<string>.Default.Equals(_description, other._description)
            && EqualityComparer<double>.Default.Equals(_length, other._length)
            && EqualityComparer<double>.Default.Equals(_width, other._width)
            && EqualityComparer<double>.Default.Equals(_thickness, other._thickness)
            && EqualityComparer<string>.Default.Equals(_unfoldedWidth, other._unfoldedWidth)
            && EqualityComparer<string>.Default.Equals(_family, other._family)
            && EqualityComparer<string>.Default.Equals(_finishCode, other._finishCode);
    }

    /// <summary>
    /// Yields the fields in constructor parameter order, enabling positional deconstruction.
    /// </summary>
    public void Deconstruct(out string code, out string description, out double length, out double width, out double thickness, out string unfoldedWidth, out string family, out string finishCode)
    {
        code = GetCode();
        description = this.Description;
        length = GetLength();
        width = GetWidth();
        thickness = GetThickness();
        unfoldedWidth = this.UnfoldedWidth;
        family = GetFamily();
        finishCode = GetFinishCode();
    }
}
