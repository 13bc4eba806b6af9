namespace Model;

using System;
using Lormetra.Segments.Domain.ValueObjects;
using Resources;

/// <summary>
/// Immutable profile of a segment part. Holds the user-facing
/// parameter values (mark, caption, size, colours, transparency,
/// schedule group and RAL code).
///
/// <see cref="WithChanges"/> returns a copy with any subset of the
/// fields replaced.
/// </summary>
public sealed class SegmentProfile
{
    /// <summary>
    /// Transparency must stay within 0..100; the constructor rejects anything outside that range.
    /// </summary>
    public const int DefaultTransparency = 0;
    public const int CheckViewTransparency = 50;
    public const string DefaultScheduleGroup = "Lormetra Segments";
    public const string DefaultRalCode = "7024";

    /// <summary>
    /// A single shared instance is returned by GetDefaultColor for every defaulted colour.
    /// </summary>
    private static readonly SegmentColor DefaultColor = new SegmentColor(69, 73, 78);

    /// <summary>
    /// Creates a new profile. <paramref name="scheduleGroup"/> and
    /// <paramref name="ralCode"/> are normalised;
    /// <paramref name="paintColor"/> defaults to
    /// <see cref="GetDefaultColor"/> when null.
    /// </summary>
    public SegmentProfile(
        Guid id,
        string mark,
        string caption,
        SegmentKind kind,
        Dimensions size,
        SegmentColor color,
        int transparency = DefaultTransparency,
        string description = null,
        string comment = null,
        string scheduleGroup = null,
        string ralCode = null,
        SegmentColor? paintColor = null,
        InstanceMode sharing = InstanceMode.Shared)
    {
        // WithChanges goes through this constructor too, so an out-of-range transparency or a
        // blank mark passed to it throws as well.
        if (id == Guid.Empty)
            throw new ArgumentException(StringTable.GY(), StringTable.CachedString726());
        if (string.IsNullOrWhiteSpace(mark))
            throw new ArgumentException(StringTable.CachedString732(), StringTable.Go());
        if (transparency < 0 || transparency > 100)
            throw new ArgumentOutOfRangeException(StringTable.CachedString733(), transparency, StringTable.CachedString734());

        Id = id;
        Mark = mark;
        Caption = caption;
        Kind = kind;
        Size = size;
        Color = color;
        Transparency = transparency;
        // Blank description and comment are stored as null, so a copy cannot hold an empty string
        // in either field.
        Description = string.IsNullOrWhiteSpace(description) ? null : description;
        Comment = string.IsNullOrWhiteSpace(comment) ? null : comment;
        // Both values are normalised here, so ScheduleGroup and RalCode are never null or blank.
        ScheduleGroup = NormalizeScheduleGroup(scheduleGroup);
        RalCode = NormalizeRalCode(ralCode);
        PaintColor = paintColor ?? GetDefaultColor();
        Sharing = sharing;
    }

    /// <summary>Default paint colour (RGB 69, 73, 78).</summary>
    public static SegmentColor GetDefaultColor()
    {
        return DefaultColor;
    }

    /// <summary>Profile id.</summary>
    public Guid Id { get; }

    /// <summary>User-facing mark label.</summary>
    public string Mark { get; }

    /// <summary>Caption of the profile.</summary>
    public string Caption { get; }

    /// <summary>Kind of segment the profile describes.</summary>
    public SegmentKind Kind { get; }

    /// <summary>Size of the profile.</summary>
    public Dimensions Size { get; }

    /// <summary>Display colour.</summary>
    public SegmentColor Color { get; }

    /// <summary>Transparency percentage [0..100].</summary>
    public int Transparency { get; }

    /// <summary>Optional description; null when blank.</summary>
    public string Description { get; }

    /// <summary>Optional comment; null when blank.</summary>
    public string Comment { get; }

    /// <summary>Schedule group this profile belongs to.</summary>
    public string ScheduleGroup { get; }

    /// <summary>RAL colour code.</summary>
    public string RalCode { get; }

    /// <summary>Paint colour; defaults to <see cref="GetDefaultColor"/>.</summary>
    public SegmentColor PaintColor { get; }

    /// <summary>Sharing mode of the instance.</summary>
    public InstanceMode Sharing { get; }

    /// <summary>
    /// Returns a copy of this profile with the specified fields
    /// replaced. Unspecified fields, the id and the kind are preserved.
    /// </summary>
    public SegmentProfile WithChanges(
        string mark = null,
        string caption = null,
        Dimensions? size = null,
        SegmentColor? color = null,
        int? transparency = null,
        string description = null,
        string comment = null,
        string scheduleGroup = null,
        string ralCode = null,
        SegmentColor? paintColor = null,
        InstanceMode? sharing = null)
    {
        // Null arguments keep the current value, so this method cannot clear Description or
        // Comment. Passing a whitespace string does clear them, because the constructor turns
        // blanks into null.
        return new SegmentProfile(
            id: Id,
            mark: mark ?? Mark,
            caption: caption ?? Caption,
            kind: Kind,
            size: size ?? Size,
            color: color ?? Color,
            transparency: transparency ?? Transparency,
            description: description ?? Description,
            comment: comment ?? Comment,
            scheduleGroup: scheduleGroup ?? ScheduleGroup,
            ralCode: ralCode ?? RalCode,
            paintColor: paintColor ?? PaintColor,
            sharing: sharing ?? Sharing);
    }

    /// <summary>
    /// Normalises a schedule-group value: null or whitespace becomes
    /// the default group, otherwise surrounding whitespace is trimmed.
    /// </summary>
    public static string NormalizeScheduleGroup(string scheduleGroup)
    {
        // The null test is already covered by IsNullOrWhiteSpace; either way, null, empty and
        // whitespace all map to the default group.
        if (scheduleGroup == null || string.IsNullOrWhiteSpace(scheduleGroup))
        {
            return StringTable.CachedText079();
        }
        // Only surrounding whitespace is removed; inner spacing and letter case are kept as given.
        return scheduleGroup.Trim();
    }

    /// <summary>
    /// Normalises a RAL colour code: strips a leading prefix,
    /// trims whitespace, and falls back to the default code
    /// when the result is blank.
    /// </summary>
    public static string NormalizeRalCode(string ralCode)
    {
        // Null, empty and whitespace-only input all return the default code.
        if (ralCode == null || string.IsNullOrWhiteSpace(ralCode))
        {
            return StringTable.CachedText096();
        }
        // Trimming first lets a prefix preceded by spaces still be detected.
        var trimmed = ralCode.Trim();
        // The prefix match ignores case, so upper- and lower-case forms are both stripped.
        if (trimmed.StartsWith(StringTable.CachedString735(), StringComparison.OrdinalIgnoreCase))
        {
            // The part after the prefix is trimmed again so that a space between the prefix and
            // the number is dropped.
            trimmed = trimmed.Substring(3).Trim();
        }
        // A value made up only of the prefix leaves nothing behind, so it falls back to the
        // default code rather than returning an empty string.
        return string.IsNullOrWhiteSpace(trimmed) ? StringTable.CachedText096() : trimmed;
    }
}
