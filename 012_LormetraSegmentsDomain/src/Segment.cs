using System;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Domain;

/// <summary>
/// Domain-driven-design <b>Aggregate Root</b> der Richtungssegment-Domäne:
/// ein einzelnes, schlankes Baustück in der 3D-Ansicht der seitlichen Abdeckung.
/// Ein Segment lebt in einem <b>eigenen</b>
/// Koordinatensystem: einen Ausgangspunkt, von dem aus es im Winkel gezeichnet
/// wird, richtet es sich vollständig aus Richtungsvektoren aus. Die
/// räumliche Platzierung eines Segments wird also durch den
/// Startpunkt, die Segmentachse
/// <see cref="Direction"/> und die Breitenachse <see cref="Normal"/> festgelegt.
/// Ein Segment trägt ausschließlich die aktuell
/// bestimmenden Werte, kein Längen-/Breitenraster. Immutable;
/// Änderungen über eine <c>With…</c>-Methode.
/// </summary>
public sealed class Segment
{
    /// <summary>
    /// Validates identity, length and both direction vectors, so a Segment can never exist with an
    /// empty id, a non-positive length or a zero axis. Overlap and SideOffset are not
    /// range-checked, so zero and negative values are accepted.
    /// </summary>
    public Segment (
        Guid id,
        Guid definitionId,
        Point3D startPoint,
        Vector3D direction,
        Vector3D normal,
        double length,
        bool isWidthMirrored = false,
        double overlap = 0.0,
        DateTime? createdAtUtc = null,
        string? ralCode = null,
        SegmentColor? constructionColor = null,
        double sideOffset = 0.0,
        string? imagePath = null)
    {
        // Guid.Empty is rejected because the id is the segment's identity, and every copy carries
        // it over unchanged.
        if (id == Guid.Empty)
            throw new ArgumentException("Segment id must not be empty.", nameof(id));
        if (definitionId == Guid.Empty)
            throw new ArgumentException("Definition id must not be empty.", nameof(definitionId));
        // Zero counts as invalid here as well, so a copy made by WithLength(0) throws instead of
        // producing a degenerate segment.
        if (length <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(length), length, "Segment length must be positive.");
        // Only the zero vector is rejected. Direction and Normal are stored as passed, so they
        // need not be unit length or perpendicular to each other.
        if (direction.IsZeroLength)
            throw new ArgumentException("Segment direction must not be the zero vector.", nameof(direction));
        if (normal.IsZeroLength)
            throw new ArgumentException("Segment normal must not be the zero vector.", nameof(normal));

        Id = id;
        DefinitionId = definitionId;
        StartPoint = startPoint;
        Direction = direction;
        Normal = normal;
        Length = length;
        IsWidthMirrored = isWidthMirrored;
        Overlap = overlap;
        SideOffset = sideOffset;
        // Falls back to the current UTC time only when no value is passed. CopyWith always passes
        // the existing CreatedAtUtc, so copies keep the original creation time.
        CreatedAtUtc = createdAtUtc ?? DateTime.UtcNow;
        // Normalized with the same rule as the template, so "RAL 7016", " 7016 " and "7016" all
        // become "7016", and null or blank input becomes the default code.
        RalCode = SegmentDefinition.NormalizeRalCode(ralCode);
        // A missing colour falls back to the shared default, so ConstructionColor is never unset.
        ConstructionColor = constructionColor ?? SegmentDefinition.DefaultConstructionColor;
        // Blank or whitespace paths are stored as null, so ImagePath is either null or non-blank.
        _imagePath = string.IsNullOrWhiteSpace(imagePath) ? null : imagePath;
    }

    /// <summary>Stable identifier of this segment (identity for Element-Tag and ID book).</summary>
    public Guid Id { get; }

    /// <summary>Id of the <see cref="SegmentDefinition"/> (register card).</summary>
    public Guid DefinitionId { get; }

    /// <summary>Start point of the segment in the room.</summary>
    public Point3D StartPoint { get; }

    /// <summary>Direction vector of the segment axis.</summary>
    public Vector3D Direction { get; }

    /// <summary>Normal — the width direction in which the cross-section of
    /// the segment extends.</summary>
    public Vector3D Normal { get; }

    /// <summary>Length of the straight segment in feet, start point
    /// → cut.</summary>
    public double Length { get; }

    /// <summary>Width axis mirrored; independent of
    /// <see cref="Overlap"/>.</summary>
    public bool IsWidthMirrored { get; }

    /// <summary>Overlap/seam dimension; independent of <see cref="IsWidthMirrored"/>.</summary>
    public double Overlap { get; }

    /// <summary>Parallel offset of the cut. Moves the cut datum
    /// without changing the segment length.</summary>
    public double SideOffset { get; }
    /// <summary>UTC creation time of the segment.</summary>
    public DateTime CreatedAtUtc { get; }

    /// <summary>Individual RAL number of the placement (overrides the template value).</summary>
    public string RalCode { get; }

    /// <summary>Individual neutral construction colour of the placement.</summary>
    public SegmentColor ConstructionColor { get; }

    /// <summary>
    /// Kept in a backing field so that null, meaning "no individual image", can be passed back
    /// through CopyWith without being mistaken for "keep the current value".
    /// </summary>
    private readonly string? _imagePath;

    /// <summary>Individual image path of the placement; <c>null</c> ⇒ no individual image.</summary>
    public string? ImagePath => _imagePath;

    // --- wither/setter: produce immutable copies ---

    /// <summary>Gibt eine Kopie mit neuem <paramref name="startPoint"/> zurück, alle anderen Eigenschaften, inkl. RAL bleiben.</summary>
    public Segment WithStartPoint(Point3D startPoint) =>
        CopyWith(startPoint: startPoint);

    /// <summary>Gibt eine Kopie mit neuem Ausgangspunkt UND neuen Richtungsvektoren
    /// <paramref name="direction"/>/<paramref name="normal"/>
    /// zurück, alle anderen Eigenschaften, inkl. RAL, bleiben.</summary>
    public Segment WithPlacement(Point3D startPoint, Vector3D direction, Vector3D normal) =>
        CopyWith(startPoint: startPoint, direction: direction, normal: normal);

    /// <summary>Gibt eine Kopie auf der anderen Registerkarte <paramref name="definitionId"/> zurück, alle anderen Eigenschaften, inkl. RAL, bleiben.</summary>
    public Segment WithDefinitionId(Guid definitionId) =>
        CopyWith(definitionId: definitionId);

    /// <summary>Gibt eine Kopie mit geänderter Spiegelung
    /// <paramref name="isWidthMirrored"/> zurück — alle anderen
    /// Eigenschaften, inkl. RAL, bleiben.</summary>
    public Segment WithWidthMirrored(bool isWidthMirrored) =>
        CopyWith(isWidthMirrored: isWidthMirrored);

    /// <summary>Gibt eine Kopie mit neuer Länge <paramref name="length"/> zurück, alle anderen Eigenschaften, inkl. RAL, bleiben.</summary>
    public Segment WithLength(double length) =>
        CopyWith(length: length);

    /// <summary>Gibt eine Kopie mit neuem Überlappungs-/Fugen-Mass
    /// <paramref name="overlap"/> zurück — alle anderen
    /// Eigenschaften, inkl. RAL, bleiben.</summary>
    public Segment WithOverlap(double overlap) =>
        CopyWith(overlap: overlap);

    /// <summary>Returns a copy with a new parallel cut offset <paramref name="sideOffset"/>.</summary>
    public Segment WithSideOffset(double sideOffset) =>
        CopyWith(sideOffset: sideOffset);

    /// <summary>Gibt eine Kopie mit neuer <see cref="RalCode"/> zurück, alle anderen Eigenschaften, inkl. Farbe, bleiben.</summary>
    public Segment WithRalCode(string? ralCode) =>
        CopyWith(ralCode: ralCode);

    /// <summary>Gibt eine Kopie mit neuer <see cref="ConstructionColor"/> zurück, alle anderen Eigenschaften, inkl. RAL, bleiben.</summary>
    public Segment WithConstructionColor(SegmentColor constructionColor) =>
        CopyWith(constructionColor: constructionColor);

    /// <summary>Gibt eine Kopie mit neuer RAL-Code- und Konstruktionsfarbe zurück, alle anderen Eigenschaften bleiben.</summary>
    public Segment WithPaint(string? ralCode, SegmentColor constructionColor) =>
        CopyWith(ralCode: ralCode, constructionColor: constructionColor);

    /// <summary>Returns a copy with a per-instance image path; <c>null</c> clears it.</summary>
    public Segment WithImagePath(string? imagePath) =>
        CopyWith(imagePath: imagePath, setImagePath: true);

    /// <summary>
    /// Every copy goes through the public constructor, so the same validation and normalization run
    /// again. Null means "keep the current value", which makes it impossible to set a field to null
    /// through this method. The one exception is the image path, where setImagePath switches to
    /// taking imagePath literally, null included. Passing null for ralCode keeps the
    /// already-normalized code rather than resetting it to the default.
    /// </summary>
    private Segment CopyWith(
        Guid? definitionId = null,
        Point3D? startPoint = null,
        Vector3D? direction = null,
        Vector3D? normal = null,
        double? length = null,
        bool? isWidthMirrored = null,
        double? overlap = null,
        string? ralCode = null,
        SegmentColor? constructionColor = null,
        double? sideOffset = null,
        string? imagePath = null,
        bool setImagePath = false) =>
        new Segment(
            Id,
            definitionId ?? DefinitionId,
            startPoint ?? StartPoint,
            direction ?? Direction,
            normal ?? Normal,
            length ?? Length,
            isWidthMirrored ?? IsWidthMirrored,
            overlap ?? Overlap,
            CreatedAtUtc,
            ralCode ?? RalCode,
            constructionColor ?? ConstructionColor,
            sideOffset ?? SideOffset,
            setImagePath ? imagePath : ImagePath);
}
