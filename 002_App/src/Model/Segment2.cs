namespace Model;

using System;
using Lormetra.Segments.Domain.ValueObjects;
using Resources;

/// <summary>
/// Immutable segment placed in the model: start point, direction and
/// axis vectors, length and colour. The <c>With…</c> methods return a
/// copy with the given values replaced; the id and the creation time
/// are always kept.
/// </summary>
public sealed class Segment2
{
    /// <summary>
    /// Creates a new segment. The colour code is normalised via
    /// <see cref="SegmentProfile.NormalizeRalCode"/>; the colour falls back
    /// to <see cref="SegmentProfile.GetDefaultColor"/> when null.
    /// </summary>
    public Segment2(
        Guid id,
        Guid ownerId,
        Point3D start,
        Vector3D direction,
        Vector3D axis,
        double length,
        bool isLocked = false,
        double inset = 0,
        DateTime? createdAt = null,
        string colorCode = null,
        SegmentColor? color = null,
        double taper = 0,
        string note = null)
    {
        // These checks also run for every copy made by With, so a With… call given a non-positive
        // length or a zero vector throws instead of returning a copy.
        if (id == Guid.Empty) throw new ArgumentException(StringTable.eR(), StringTable.CachedString726());
        if (ownerId == Guid.Empty) throw new ArgumentException(StringTable.GY(), StringTable.Gy());
        if (length <= 0) throw new ArgumentOutOfRangeException(StringTable.CachedText338(), length, StringTable.CachedString727());
        if (direction.IsZeroLength) throw new ArgumentException(StringTable.CachedString728(), StringTable.CachedString729());
        if (axis.IsZeroLength) throw new ArgumentException(StringTable.CachedString730(), StringTable.CachedString731());

        Id = id;
        OwnerId = ownerId;
        Start = start;
        Direction = direction;
        Axis = axis;
        Length = length;
        IsLocked = isLocked;
        Inset = inset;
        Taper = taper;
        // Only the default is UTC; a supplied createdAt is stored as given, and With passes it on
        // unchanged so every copy keeps the original time.
        CreatedAt = createdAt ?? DateTime.UtcNow;
        // Normalising here means a blank or null code always ends up as the default code, so
        // ColorCode is never null or blank.
        ColorCode = SegmentProfile.NormalizeRalCode(colorCode);
        Color = color ?? SegmentProfile.GetDefaultColor();
        // Whitespace-only notes are stored as null, so callers test for null only.
        Note = string.IsNullOrWhiteSpace(note) ? null : note;
    }

    /// <summary>Segment id.</summary>
    public Guid Id { get; }

    /// <summary>Id of the owning instance.</summary>
    public Guid OwnerId { get; }

    /// <summary>Start point of the segment.</summary>
    public Point3D Start { get; }

    /// <summary>Direction vector of the segment.</summary>
    public Vector3D Direction { get; }

    /// <summary>Axis vector of the segment.</summary>
    public Vector3D Axis { get; }

    /// <summary>Length of the segment.</summary>
    public double Length { get; }

    /// <summary>True if the segment is locked.</summary>
    public bool IsLocked { get; }

    /// <summary>Inset of the segment.</summary>
    public double Inset { get; }

    /// <summary>Taper of the segment.</summary>
    public double Taper { get; }

    /// <summary>UTC timestamp when the segment was created.</summary>
    public DateTime CreatedAt { get; }

    /// <summary>Normalised RAL colour code.</summary>
    public string ColorCode { get; }

    /// <summary>Display colour.</summary>
    public SegmentColor Color { get; }

    /// <summary>Optional note; null when blank.</summary>
    public string Note { get; }

    public Segment2 WithStart(Point3D start)
    {
        // Every With… method builds a new instance through the constructor, so the id stays the
        // same and all validation runs again.
        return With(start: start);
    }

    public Segment2 WithPlacement(Point3D start, Vector3D direction, Vector3D axis)
    {
        return With(start: start, direction: direction, axis: axis);
    }

    public Segment2 WithId(Guid id)
    {
        // This replaces OwnerId; Id itself is never changed by any With… method.
        return With(ownerId: id);
    }

    public Segment2 WithLocked(bool isLocked)
    {
        return With(isLocked: isLocked);
    }

    public Segment2 WithLength(double length)
    {
        return With(length: length);
    }

    public Segment2 WithInset(double inset)
    {
        return With(inset: inset);
    }

    public Segment2 WithTaper(double taper)
    {
        return With(taper: taper);
    }

    public Segment2 WithColorCode(string colorCode)
    {
        // The code is normalised again in the constructor, so a blank argument resets it to the
        // default code rather than keeping the current one.
        return With(colorCode: colorCode);
    }

    public Segment2 WithColor(SegmentColor color)
    {
        return With(color: color);
    }

    public Segment2 WithColorAndCode(string colorCode, SegmentColor color)
    {
        return With(colorCode: colorCode, color: color);
    }

    public Segment2 WithImagePath(string imagePath)
    {
        // replaceNote makes a null or blank value clear the note, which a plain null in With
        // cannot do because null there means "keep".
        return With(note: imagePath, replaceNote: true);
    }

    /// <summary>
    /// Returns a copy with the given values replaced. The note is only
    /// replaced when <paramref name="replaceNote"/> is true.
    /// </summary>
    private Segment2 With(
        Guid? ownerId = null,
        Point3D? start = null,
        Vector3D? direction = null,
        Vector3D? axis = null,
        double? length = null,
        bool? isLocked = null,
        double? inset = null,
        string colorCode = null,
        SegmentColor? color = null,
        double? taper = null,
        string note = null,
        bool replaceNote = false)
    {
        // A null argument means "keep the current value", so With alone cannot set a field back to
        // null. The note is the exception, handled by replaceNote.
        return new Segment2(
            id: Id,
            ownerId: ownerId ?? OwnerId,
            start: start ?? Start,
            direction: direction ?? Direction,
            axis: axis ?? Axis,
            length: length ?? Length,
            isLocked: isLocked ?? IsLocked,
            inset: inset ?? Inset,
            createdAt: CreatedAt,
            colorCode: colorCode ?? ColorCode,
            color: color ?? Color,
            taper: taper ?? Taper,
            note: replaceNote ? note : Note);
    }
}
