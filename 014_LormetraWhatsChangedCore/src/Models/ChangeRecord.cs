namespace Lormetra.WhatsChanged.Core.Models;

public sealed class ChangeRecord
{
    public required string DocumentKey { get; init; }
    public required string DocumentName { get; init; }
    public long ElementId { get; init; }
    /// <summary>
    /// Empty when not set; rows may carry only ElementId.
    /// </summary>
    public string UniqueId { get; init; } = string.Empty;

    /// <summary>For <see cref="PrimaryChangeType.Replaced"/>: the disappeared row's ElementId.</summary>
    public long PreviousElementId { get; init; }

    /// <summary>Per-pair assignment; null on aggregated rows.</summary>
    public PrimaryChangeType? PrimaryType { get; init; }

    /// <summary>Dominant-type summary; null on per-pair rows.</summary>
    public AggregatedChangeType? AggregatedType { get; init; }

    public bool IsAggregated => AggregatedType is not null;

    public IReadOnlyList<ChangeTag> Tags { get; init; } = Array.Empty<ChangeTag>();
    public string Category { get; init; } = string.Empty;
    public string ElementName { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string ChangeDetails { get; init; } = string.Empty;
    public string OldValue { get; init; } = string.Empty;
    public string NewValue { get; init; } = string.Empty;

    /// <summary>Host Revit link instance for rows that originate from a host↔link compare.</summary>
    public long? HostLinkInstanceId { get; init; }

    /// <summary>XY move distance in millimetres for movement / rigid-transform rows; null when unbounded or not measured.</summary>
    public double? MovementDeltaMm { get; init; }

    /// <summary>Project-coordinate bounding box min X (mm); null when the capture had no bounds.</summary>
    public double? BBoxMinX { get; init; }

    /// <summary>Project-coordinate bounding box min Y (mm), paired with <see cref="BBoxMinX"/>; null when unbounded.</summary>
    public double? BBoxMinY { get; init; }

    /// <summary>Project-coordinate bounding box min Z (mm), paired with <see cref="BBoxMinX"/>; null when the capture had no bounds.</summary>
    public double? BBoxMinZ { get; init; }

    /// <summary>Project-coordinate bounding box max X (mm), paired with <see cref="BBoxMinX"/>; null when unbounded.</summary>
    public double? BBoxMaxX { get; init; }

    /// <summary>Project-coordinate bounding box max Y (mm), paired with <see cref="BBoxMinX"/>; null when unbounded.</summary>
    public double? BBoxMaxY { get; init; }

    /// <summary>Project-coordinate bounding box max Z (mm), paired with <see cref="BBoxMinX"/>; null when the capture had no bounds.</summary>
    public double? BBoxMaxZ { get; init; }

    /// <summary>
    /// Treats an all-zero box as unbounded, matching the baseline convention where 0 means
    /// unbounded. A box with some real nulls or partly zero values is judged only by the null
    /// check.
    /// </summary>
    public bool HasBaseBounds
        => BBoxMinX is not null && BBoxMinY is not null && BBoxMinZ is not null
           && BBoxMaxX is not null && BBoxMaxY is not null && BBoxMaxZ is not null
           && !(BBoxMinX == 0 && BBoxMinY == 0 && BBoxMinZ == 0 && BBoxMaxX == 0 && BBoxMaxY == 0 && BBoxMaxZ == 0);
}
