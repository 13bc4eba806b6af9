using System;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Domain;

/// <summary>
/// Register card of a lining segment
/// — in <b>feet</b> (Revit internal length unit).
///
/// Immutable
/// (<see cref="SegmentColor"/> is a struct); changes via <see cref="With"/>.
/// </summary>
public sealed class SegmentDefinition
{
    /// <summary>Default transparency of a lining segment (fully opaque).</summary>
    public const int DefaultTransparency = 0;

    /// <summary>Transparency of a colour check view.</summary>
    public const int CheckViewTransparency = 50;

    /// <summary>Default ID-Book gruopping, if the segment template does not specify one.</summary>
    public const string DefaultScheduleGroup = "Lormetra Segments";

    /// <summary>Default RAL number of a new segment template, if the template does not determine one.</summary>
    public const string DefaultRalCode = "7024";

    /// <summary>
    /// Validates the id, mark and transparency, and normalizes the schedule group, RAL code and
    /// construction colour, so none of these properties is ever empty after construction. Kind is
    /// fixed at construction, and With never changes it.
    /// </summary>
    public SegmentDefinition(
        Guid id,
        string mark,
        string? description,
        SegmentType kind,
        Dimensions dimensions,
        SegmentColor color,
        int transparency = DefaultTransparency,
        string? imagePath = null,
        string? unfoldedWidth = null,
        string? scheduleGroup = null,
        string? ralCode = null,
        SegmentColor? constructionColor = null,
        LengthInheritanceMode lengthInheritanceMode = LengthInheritanceMode.Shared)
    {
        if (id == Guid.Empty)
            throw new ArgumentException("Definition id must not be empty.", nameof(id));
        // A mark made only of whitespace is rejected, but a valid mark is stored untrimmed.
        if (string.IsNullOrWhiteSpace(mark))
            throw new ArgumentException("Mark must not be null or whitespace.", nameof(mark));
        // Transparency is an inclusive percentage. For example, 0 and 100 pass, while -1 and 101
        // throw.
        if ((transparency < 0) || (transparency > 100))
            throw new ArgumentOutOfRangeException(
                nameof(transparency), transparency, "Transparency is a percentage from 0 to 100.");

        Id = id;
        Mark = mark;
        Description = description;
        Kind = kind;
        Dimensions = dimensions;
        Color = color;
        Transparency = transparency;
        // A blank path becomes null, which the UI reads as "use a generated thumbnail".
        _imagePath = string.IsNullOrWhiteSpace(imagePath) ? null : imagePath;     // null ⇒ thumbnail
        // Blank text becomes null, meaning there is no unfolded-width information.
        _unfoldedWidth = string.IsNullOrWhiteSpace(unfoldedWidth) ? null : unfoldedWidth;
        ScheduleGroup = NormalizeScheduleGroup(scheduleGroup);
        RalCode = NormalizeRalCode(ralCode);
        ConstructionColor = constructionColor ?? DefaultConstructionColor;
        LengthInheritanceMode = lengthInheritanceMode;
    }

    /// <summary>
    /// With reads from these fields through the properties, so a null stays null in the copy. For
    /// the same reason, With cannot clear an image path or unfolded width once one is set.
    /// </summary>
    private readonly string? _imagePath;
    private readonly string? _unfoldedWidth;

    public Guid Id { get; }

    /// <summary>Short identifier of the register card.</summary>
    public string Mark { get; }

    /// <summary>Optional label/description.</summary>
    public string? Description { get; }

    /// <summary>Shape of the segment.</summary>
    public SegmentType Kind { get; }

    /// <summary>Dimensions in feet — length, width and sheet thickness.</summary>
    public Dimensions Dimensions { get; }

    /// <summary>Presentation colour of the model geometry.</summary>
    public SegmentColor Color { get; }

    /// <summary>Lining transparency in percent — 0 ⇒ fully opaque, &gt; 0 ⇒ transparent.</summary>
    public int Transparency { get; }

    /// <summary>Path of a preview image; <c>null</c> ⇒
    /// the UI will use a generated thumbnail instead.</summary>
    public string? ImagePath => _imagePath;

    /// <summary>Unfolded blank size as text; <c>null</c> ⇒ no information.</summary>
    public string? UnfoldedWidth => _unfoldedWidth;

    /// <summary>ID-Book gruopping: after which main heading this
    /// register card is worked off. Never empty — <see cref="NormalizeScheduleGroup"/>.</summary>
    public string ScheduleGroup { get; }

    /// <summary>Default-RAL-number of the register card.
    /// Normalized without the "RAL" prefix — see <see cref="NormalizeRalCode"/>.</summary>
    public string RalCode { get; }

    /// <summary>Default for the segment construction-colour.</summary>
    public SegmentColor ConstructionColor { get; }

    /// <summary>How the segment length is inherited.</summary>
    public LengthInheritanceMode LengthInheritanceMode { get; }

    /// <summary>Returns a copy with modified fields (immutable).</summary>
    public SegmentDefinition With(
        string? mark = null,
        string? description = null,
        Dimensions? dimensions = null,
        SegmentColor? color = null,
        int? transparency = null,
        string? imagePath = null,
        string? unfoldedWidth = null,
        string? scheduleGroup = null,
        string? ralCode = null,
        SegmentColor? constructionColor = null,
        LengthInheritanceMode? lengthInheritanceMode = null) =>
        new SegmentDefinition(
            Id,
            mark ?? Mark,
            description ?? Description,
            Kind,
            dimensions ?? Dimensions,
            color ?? Color,
            transparency ?? Transparency,
            imagePath ?? ImagePath,
            unfoldedWidth ?? UnfoldedWidth,
            scheduleGroup ?? ScheduleGroup,
            ralCode ?? RalCode,
            constructionColor ?? ConstructionColor,
            lengthInheritanceMode ?? LengthInheritanceMode);

    /// <summary>Normalizes a missing/blank gruoupping to the fallback heading.</summary>
    public static string NormalizeScheduleGroup(string? scheduleGroup) =>
        string.IsNullOrWhiteSpace(scheduleGroup) ? DefaultScheduleGroup : scheduleGroup.Trim();

    /// <summary>Normalizes the RAL number: trimmed, a leading prefix "RAL"
    /// removed; empty ⇒ <see cref="DefaultRalCode"/>.</summary>
    public static string NormalizeRalCode(string? ralCode)
    {
        // Null, empty and whitespace input all fall back to the default code, so the result is
        // never empty.
        if (string.IsNullOrWhiteSpace(ralCode)) return DefaultRalCode;
        string trimmed = ralCode.Trim();
        // The prefix check ignores case, so for example "ral 9005" becomes "9005". Only one
        // leading prefix is removed.
        if (trimmed.StartsWith("RAL", StringComparison.OrdinalIgnoreCase)) trimmed = trimmed.Substring(3).Trim();
        // Input that consisted only of the prefix, such as "RAL", is left empty after stripping,
        // so it also falls back to the default code.
        return string.IsNullOrWhiteSpace(trimmed) ? DefaultRalCode : trimmed;
    }
    /// <summary>Default construction colour of each segment template and new placement.</summary>
    public static SegmentColor DefaultConstructionColor { get; } = new SegmentColor(69, 73, 78);
}
