/*
 * Holds one element's state as captured by a scan: identity, classification, fingerprints,
 * parameter maps, location, rotation and world bounding box. ToBaseline turns a capture into an
 * ElementBaseline under a caller-supplied document key, copying every value except
 * FingerprintParams and HostLinkInstanceId, so neither reaches the baseline. Most values are
 * init-only, while the two fingerprint strings and FingerprintParams can still be set after
 * construction.
 */
namespace Lormetra.WhatsChanged.Core.Models;

public sealed class ElementCapture
{
    public required string UniqueId { get; init; }
    /// <summary>
    /// Nullable and settable after construction; ToBaseline does not copy it.
    /// </summary>
    public List<(string, string)>? FingerprintParams { get; set; }
    public string Category { get; init; } = string.Empty;
    public string FamilyName { get; init; } = string.Empty;
    public string TypeName { get; init; } = string.Empty;
    public string Level { get; init; } = string.Empty;
    public string Phase { get; init; } = string.Empty;
    /// <summary>
    /// Settable rather than init-only, so it can be filled in after the capture object is created.
    /// </summary>
    public string GeometryFingerprint { get; set; } = string.Empty;
    public string ParameterFingerprint { get; set; } = string.Empty;
    /// <summary>
    /// Both parameter maps default to ParameterSnapshot.Empty rather than null.
    /// </summary>
    public IReadOnlyDictionary<string, string> Parameters { get; init; } = ParameterSnapshot.Empty;
    public IReadOnlyDictionary<string, string> RawParameters { get; init; } = ParameterSnapshot.Empty;
    public double LocationX { get; init; }
    public double LocationY { get; init; }
    public double LocationZ { get; init; }
    public double Rotation { get; init; }
    public string DisplayLabel { get; init; } = string.Empty;
    public long ElementId { get; init; }
    /// <summary>
    /// Not carried over by ToBaseline, so the baseline does not keep it.
    /// </summary>
    public long? HostLinkInstanceId { get; init; }

    /// <summary>
    /// Axis-aligned world-coordinates bounding box captured at scan time.
    /// </summary>
    public double BBoxMinX { get; init; }
    public double BBoxMinY { get; init; }
    public double BBoxMinZ { get; init; }
    public double BBoxMaxX { get; init; }
    public double BBoxMaxY { get; init; }
    public double BBoxMaxZ { get; init; }

    /// <summary>
    /// The document key comes from the caller because a capture holds none; both parameter
    /// dictionaries are assigned by reference, so the baseline shares the same instances.
    /// </summary>
    public ElementBaseline ToBaseline(string documentKey) =>
        new()
        {
            DocumentKey = documentKey,
            UniqueId = UniqueId,
            Category = Category,
            FamilyName = FamilyName,
            TypeName = TypeName,
            Level = Level,
            Phase = Phase,
            GeometryFingerprint = GeometryFingerprint,
            ParameterFingerprint = ParameterFingerprint,
            Parameters = Parameters,
            RawParameters = RawParameters,
            LocationX = LocationX,
            LocationY = LocationY,
            LocationZ = LocationZ,
            Rotation = Rotation,
            DisplayLabel = DisplayLabel,
            ElementId = ElementId,
            BBoxMinX = BBoxMinX,
            BBoxMinY = BBoxMinY,
            BBoxMinZ = BBoxMinZ,
            BBoxMaxX = BBoxMaxX,
            BBoxMaxY = BBoxMaxY,
            BBoxMaxZ = BBoxMaxZ
        };
}
