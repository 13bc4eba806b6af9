using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;

namespace App.Segments;

/// <summary>
/// Reine Helfer-Funktionen: prüfen, ob Geschwister-Segmente eines Profils in
/// Länge, Farbe/RAL oder Bildpfad voneinander abweichen, und gleichen sie an
/// die Werte des Profils bzw. des kanonischen Segments an.
/// </summary>
public static class SegmentSplitter
{
    /// <summary>
    /// Absolute tolerance in feet. For example, 3.0 and 3.0000000005 differ by 5e-10, so they count
    /// as equal.
    /// </summary>
    private const double ToleranceFeet = 1e-9;

    /// <summary>True wenn die Länge unter den Geschwistern variiert.</summary>
    public static bool HasDivergentLength(IReadOnlyList<Segment2> siblings, SegmentProfile canonical)
    {
        // Only a Unique profile lets segments carry their own values, so a Shared profile never
        // reports a difference.
        if (canonical.Sharing() != InstanceMode.Unique) return false;
        // An empty list or a single segment has nothing to compare against and never differs.
        if (siblings.Count <= 1) return false;
        var firstLen = LengthResolver.ResolveLength(siblings[0], canonical);
        for (int i = 1; i < siblings.Count; i++)
        {
            var len = LengthResolver.ResolveLength(siblings[i], canonical);
            // Each segment is checked against the first one only. Since equality is transitive
            // here up to the tolerance, this finds any spread.
            if (!ApproxEqual(len, firstLen)) return true;
        }
        return false;
    }

    /// <summary>True wenn RAL-Code ODER Farbe unter den Geschwistern variieren.</summary>
    public static bool HasDivergentColor(IReadOnlyList<Segment2> siblings, SegmentProfile canonical)
    {
        if (canonical.Sharing() != InstanceMode.Unique) return false;
        if (siblings.Count <= 1) return false;
        var firstRal = LabelResolver.ResolveLabel(siblings[0], canonical);
        var firstCol = ColorResolver.ResolveSegmentColor(siblings[0], canonical);
        for (int i = 1; i < siblings.Count; i++)
        {
            var ral = LabelResolver.ResolveLabel(siblings[i], canonical);
            var col = ColorResolver.ResolveSegmentColor(siblings[i], canonical);
            // The RAL code is compared ordinally, so case matters. For colour, only R, G and B
            // count.
            if (!string.Equals(ral, firstRal, StringComparison.Ordinal) || !EqualsRgb(col, firstCol))
                return true;
        }
        return false;
    }

    /// <summary>True wenn Bildpfad unter den Geschwistern variiert.</summary>
    public static bool HasDivergentImage(IReadOnlyList<Segment2> siblings, SegmentProfile canonical)
    {
        if (canonical.Sharing() != InstanceMode.Unique) return false;
        if (siblings.Count <= 1) return false;
        var firstImg = NameResolver.ResolveSegmentName(siblings[0], canonical);
        for (int i = 1; i < siblings.Count; i++)
        {
            // Path equality is left to FilePathValidator.PathsEqual rather than plain string
            // comparison.
            if (!FilePathValidator.PathsEqual(firstImg, NameResolver.ResolveSegmentName(siblings[i], canonical)))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true as soon as length, colour/RAL or image differs. Later checks are skipped once
    /// one hits.
    /// </summary>
    public static bool HasDivergentSegments(IReadOnlyList<Segment2> siblings, SegmentProfile canonical)
        => HasDivergentLength(siblings, canonical)
           || HasDivergentColor(siblings, canonical)
           || HasDivergentImage(siblings, canonical);

    /// <summary>Setzt Länge, RAL-Code, Farbe und Bildpfad des Profils auf alle Segmente der Liste.</summary>
    public static IReadOnlyList<Segment2> ConformToSpec(IReadOnlyList<Segment2> siblings, SegmentProfile canonical)
        => WithLengthColorAndImage(siblings, canonical.Size().Length, canonical.RalCode(), canonical.PaintColor(), canonical.Description);

    /// <summary>Setzt neue Länge, RAL-Code und Farbe auf alle Segmente der Liste.</summary>
    public static IReadOnlyList<Segment2> WithLengthAndColor(IReadOnlyList<Segment2> siblings, double newLengthFeet, string newRalCode, SegmentColor newConstructionColor)
        => siblings.Select(s => s.WithLength(newLengthFeet).WithColorAndCode(newRalCode, newConstructionColor)).ToList();

    /// <summary>Setzt neue Länge, RAL-Code, Farbe und Bildpfad auf alle Segmente der Liste.</summary>
    public static IReadOnlyList<Segment2> WithLengthColorAndImage(IReadOnlyList<Segment2> siblings, double newLengthFeet, string newRalCode, SegmentColor newConstructionColor, string imagePath)
        => siblings.Select(s => s.WithLength(newLengthFeet).WithColorAndCode(newRalCode, newConstructionColor).WithImagePath(imagePath)).ToList();

    /// <summary>Macht das Profil zum Shared-Profil mit den Werten des kanonischen
    /// Segments und gleicht alle Geschwister an diese Werte an.</summary>
    public static SegmentProfile Canonicalize(SegmentProfile profile, IReadOnlyList<Segment2> siblings, out IReadOnlyList<Segment2> updatedSiblings)
    {
        // PickCanonical throws on an empty list, so Canonicalize needs at least one segment.
        var first = PickCanonical(siblings, profile);
        // All values are resolved against the old profile before it is replaced.
        double canonicalLength = LengthResolver.ResolveLength(first, profile);
        string canonicalRal = LabelResolver.ResolveLabel(first, profile);
        SegmentColor canonicalColor = ColorResolver.ResolveSegmentColor(first, profile);
        string canonicalImage = NameResolver.ResolveSegmentName(first, profile);
        // Only length changes in the dimensions. Width and thickness stay from the old profile,
        // and the result is Shared.
        var newShared = new SegmentProfile(
            profile.Id(),
            profile.Mark(),
            profile.Caption,
            profile.Kind(),
            new Dimensions(canonicalLength, profile.Size().Width, profile.Size().Thickness),
            profile.Color(),
            profile.Transparency(),
            canonicalImage,
            profile.Comment,
            profile.ScheduleGroup(),
            canonicalRal,
            new SegmentColor?(canonicalColor),
            InstanceMode.Shared);
        // Siblings get exactly the values stored in the new profile, so none of the difference
        // checks fire afterwards.
        updatedSiblings = siblings.Select(s => s.WithLength(canonicalLength).WithColorAndCode(canonicalRal, canonicalColor).WithImagePath(canonicalImage)).ToList();
        return newShared;
    }

    /// <summary>Übernimmt Profil-Id und Bildpfad aus dem Zielprofil.</summary>
    public static Segment2 ApplyRalFrom(Segment2 segment, SegmentProfile current, SegmentProfile target)
    {
        string image = NameResolver.ResolveSegmentName(segment, current);
        // A Unique target keeps the segment's own resolved value. A Shared target imposes its own.
        if (target.Sharing() == InstanceMode.Unique)
            return segment.WithId(target.Id()).WithImagePath(image);
        return segment.WithId(target.Id()).WithImagePath(target.Description);
    }

    /// <summary>Übernimmt Profil-Id und Länge aus dem Zielprofil.</summary>
    public static Segment2 ApplyLengthFrom(Segment2 segment, SegmentProfile current, SegmentProfile target)
    {
        double length = LengthResolver.ResolveLength(segment, current);
        if (target.Sharing() == InstanceMode.Unique)
            return segment.WithId(target.Id()).WithLength(length);
        return segment.WithId(target.Id()).WithLength(target.Size().Length);
    }

    /// <summary>Übernimmt Profil-Id, RAL-Code und Farbe aus dem Zielprofil.</summary>
    public static Segment2 ApplyAppearanceFrom(Segment2 segment, SegmentProfile current, SegmentProfile target)
    {
        string ral = LabelResolver.ResolveLabel(segment, current);
        SegmentColor color = ColorResolver.ResolveSegmentColor(segment, current);
        if (target.Sharing() == InstanceMode.Unique)
            return segment.WithId(target.Id()).WithColorAndCode(ral, color);
        return segment.WithId(target.Id()).WithColorAndCode(target.RalCode(), target.PaintColor());
    }

    /// <summary>True wenn das Zielprofil Unique ist und die Länge des Segments davon abweicht.</summary>
    public static bool DiffersInLength(Segment2 segment, SegmentProfile current, SegmentProfile target)
    {
        // Against a Shared target a segment never counts as differing.
        if (target.Sharing() != InstanceMode.Unique) return false;
        double length = LengthResolver.ResolveLength(segment, current);
        return !ApproxEqual(length, target.Size().Length);
    }

    public static double GetCanonicalLength(IReadOnlyList<Segment2> siblings, SegmentProfile canonical)
    {
        // An empty list falls back to the profile length instead of throwing.
        if (siblings.Count == 0) return canonical.Size().Length;
        return LengthResolver.ResolveLength(PickCanonical(siblings, canonical), canonical);
    }

    /// <summary>Liefert das älteste Segment (bei Gleichstand nach Id).</summary>
    public static Segment2 PickCanonical(IReadOnlyList<Segment2> siblings, SegmentProfile canonical)
    {
        if (siblings.Count == 0)
            throw new InvalidOperationException(StringTable.StringAt453());
        // The oldest segment wins, and Id breaks ties so the choice is the same regardless of list
        // order.
        return siblings.OrderBy(s => s.CreatedAt()).ThenBy(s => s.Id()).First();
    }

    private static bool EqualsRgb(SegmentColor a, SegmentColor b)
        => a.R == b.R && a.G == b.G && a.B == b.B;

    private static bool ApproxEqual(double a, double b)
        => Math.Abs(a - b) < ToleranceFeet;
}
