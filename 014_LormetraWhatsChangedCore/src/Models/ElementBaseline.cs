namespace Lormetra.WhatsChanged.Core.Models;

public sealed class ElementBaseline
{
    public required string DocumentKey { get; init; }
    public required string UniqueId { get; init; }
    public string Category { get; init; } = string.Empty;
    public string FamilyName { get; init; } = string.Empty;
    public string TypeName { get; init; } = string.Empty;
    /// <summary>
    /// Units are not stated here; the bounding box fields are in mm.
    /// </summary>
    public double LocationX { get; init; }
    public double LocationY { get; init; }
    public double LocationZ { get; init; }
    public double Rotation { get; init; }
    public string Level { get; init; } = string.Empty;
    public string Phase { get; init; } = string.Empty;
    public string GeometryFingerprint { get; init; } = string.Empty;
    public string ParameterFingerprint { get; init; } = string.Empty;
    /// <summary>
    /// Both dictionaries default to a shared empty instance rather than null.
    /// </summary>
    public IReadOnlyDictionary<string, string> Parameters { get; init; } = ParameterSnapshot.Empty;
    public IReadOnlyDictionary<string, string> RawParameters { get; init; } = ParameterSnapshot.Empty;

    /// <summary>Opaque backlink to the capture that produced this baseline; 0 when unknown (e.g. replayed legacy captures).</summary>
    public long ElementId { get; init; }

    /// <summary>Precomputed human-readable row affordance, set by capture providers so core stays Revit-free.</summary>
    public string DisplayLabel { get; init; } = string.Empty;

    /// <summary>Project-coordinate bounding box min X (mm); 0 means unbounded (legacy rows or unsupported Revit elements).</summary>
    public double BBoxMinX { get; init; }

    /// <summary>Project-coordinate bounding box min Y (mm), paired with <see cref="BBoxMinX"/>; 0 means unbounded.</summary>
    public double BBoxMinY { get; init; }

    /// <summary>Project-coordinate bounding box min Z (mm), paired with <see cref="BBoxMinX"/>; 0 means unbounded.</summary>
    public double BBoxMinZ { get; init; }

    /// <summary>Project-coordinate bounding box max X (mm), paired with <see cref="BBoxMinX"/>; 0 means unbounded.</summary>
    public double BBoxMaxX { get; init; }

    /// <summary>Project-coordinate bounding box max Y (mm), paired with <see cref="BBoxMinX"/>; 0 means unbounded.</summary>
    public double BBoxMaxY { get; init; }

    /// <summary>Project-coordinate bounding box max Z (mm), paired with <see cref="BBoxMinX"/>; 0 means unbounded.</summary>
    public double BBoxMaxZ { get; init; }
}
