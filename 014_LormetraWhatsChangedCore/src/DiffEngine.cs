/*
 * Compares a fresh capture of documents and their elements against a stored baseline and returns a
 * PendingDiff of change records. Compare indexes the baseline by document key and unique id. For
 * each captured document it emits link-replaced, added, modified and deleted records, then reports
 * deletions for baseline documents missing from the capture. Modified elements get tags from
 * DetectTags, which checks location, rotation, geometry, type, level, phase and parameters. The
 * tags are sorted by a fixed priority, so the first tag picks the summary text in
 * CreateElementChange. A first run returns an empty change list without comparing anything.
 */
using Lormetra.WhatsChanged.Core.Interfaces;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core;

public sealed class DiffEngine : IDiffEngine
{
    private readonly IFingerprintService _fingerprints;
    /// <summary>
    /// Millimetres per foot; location coordinates are treated as feet, so a 0.01 ft shift becomes
    /// 3.048 mm.
    /// </summary>
    private const double FeetToMm = 304.8;

    public DiffEngine(IFingerprintService fingerprints) => _fingerprints = fingerprints;

    public PendingDiff Compare(IReadOnlyList<DocumentCapture> current, IReadOnlyList<ElementBaseline> baseline, IReadOnlyDictionary<string, string> baselineDocumentFingerprints, bool isFirstRun, ICollection<string>? scopedDocumentKeys = null, double movementToleranceMm = 1, IReadOnlyDictionary<string, string>? baselineDocumentNames = null)
    {
        // With no baseline to compare, the hash comes from a fixed string, so every first-run diff
        // carries the same hash.
        if (isFirstRun)
        {
            return new PendingDiff
            {
                DiffHash = DiffHash.Compute("first-run"),
                CreatedAt = DateTime.UtcNow,
                IsFirstRun = true,
                Changes = []
            };
        }

        var changes = new List<ChangeRecord>();
        // Two-level lookup from document key to unique id to baseline entry; ToDictionary throws
        // if one document holds the same UniqueId twice.
        var baselineByDocument = baseline
            .GroupBy(b => b.DocumentKey)
            .ToDictionary(g => g.Key, g => g.ToDictionary(e => e.UniqueId));
        // Used after the main loop to find baseline documents that were not captured this time.
        var currentDocKeys = current.Select(c => c.DocumentKey).ToHashSet();

        foreach (var doc in current)
        {
            // When no fingerprint is stored, oldFp stays null and the empty check below skips the
            // link-replaced record.
            baselineDocumentFingerprints.TryGetValue(doc.DocumentKey, out var oldFp);
            // Only non-host documents with a stored, differing fingerprint and existing baseline
            // elements get a link-replaced record; element-level changes are still reported after
            // it.
            if (!doc.IsHost && !string.IsNullOrEmpty(oldFp) && oldFp != doc.FileFingerprint && baselineByDocument.ContainsKey(doc.DocumentKey))
            {
                changes.Add(new ChangeRecord
                {
                    DocumentKey = doc.DocumentKey,
                    DocumentName = doc.DisplayName,
                    AggregatedType = AggregatedChangeType.LinkReplaced,
                    Description = "Link file replaced",
                    ChangeDetails = "Link file replaced",
                    NewValue = doc.FileFingerprint,
                    OldValue = oldFp
                });
            }

            baselineByDocument.TryGetValue(doc.DocumentKey, out var oldElements);
            // A document with no baseline gets an empty map, so every one of its elements is
            // reported as Added.
            var oldMap = oldElements ?? new Dictionary<string, ElementBaseline>();
            // Collects the ids seen in this capture so the removal pass can find baseline elements
            // that vanished.
            var currentIds = new HashSet<string>();

            foreach (var element in doc.Elements)
            {
                currentIds.Add(element.UniqueId);
                if (!oldMap.TryGetValue(element.UniqueId, out var old))
                {
                    changes.Add(CreateElementChange(doc, element, PrimaryChangeType.Added, []));
                    continue;
                }

                // A matched element is reported as Modified only when at least one tag was
                // detected.
                var tags = DetectTags(old, element, movementToleranceMm);
                if (tags.Count > 0)
                {
                    changes.Add(CreateElementChange(doc, element, PrimaryChangeType.Modified, tags, old));
                }
            }

            // Deleted records keep the baseline bounding box; the builder gets false here and true
            // for whole missing documents.
            foreach (var removed in oldMap.Values.Where(b => !currentIds.Contains(b.UniqueId)))
            {
                changes.Add(new ChangeRecord
                {
                    DocumentKey = doc.DocumentKey,
                    DocumentName = doc.DisplayName,
                    UniqueId = removed.UniqueId,
                    PreviousElementId = removed.ElementId,
                    PrimaryType = PrimaryChangeType.Deleted,
                    Category = removed.Category,
                    ElementName = removed.DisplayLabel,
                    Description = "Element removed",
                    ChangeDetails = DeletedChangeDetailsBuilder.Build(removed, false),
                    BBoxMinX = removed.BBoxMinX,
                    BBoxMinY = removed.BBoxMinY,
                    BBoxMinZ = removed.BBoxMinZ,
                    BBoxMaxX = removed.BBoxMaxX,
                    BBoxMaxY = removed.BBoxMaxY,
                    BBoxMaxZ = removed.BBoxMaxZ,
                });
            }
        }

        foreach (var removedDoc in baselineByDocument.Keys.Where(k => !currentDocKeys.Contains(k)))
        {
            // When a scope is given, only missing documents inside it are reported; with no scope,
            // every missing baseline document is reported.
            if (scopedDocumentKeys is not null && !scopedDocumentKeys.Contains(removedDoc)) continue;
            // Falls back to the document key when no name is stored or the name is blank.
            var removedDocumentName = baselineDocumentNames is not null && baselineDocumentNames.TryGetValue(removedDoc, out var n) && !string.IsNullOrWhiteSpace(n) ? n : removedDoc;

            foreach (var removed in baselineByDocument[removedDoc].Values)
            {
                changes.Add(new ChangeRecord
                {
                    DocumentKey = removedDoc,
                    DocumentName = removedDocumentName,
                    UniqueId = removed.UniqueId,
                    PreviousElementId = removed.ElementId,
                    PrimaryType = PrimaryChangeType.Deleted,
                    Category = removed.Category,
                    ElementName = removed.DisplayLabel,
                    Description = "Document or link unavailable",
                    ChangeDetails = DeletedChangeDetailsBuilder.Build(removed, true)
                });
            }
        }

        // The hash is computed over the full change list.
        return new PendingDiff
        {
            DiffHash = DiffHash.Compute(changes),
            CreatedAt = DateTime.UtcNow,
            IsFirstRun = false,
            Changes = changes
        };
    }

    private List<ChangeTag> DetectTags(ElementBaseline old, ElementCapture current, double movementToleranceMm)
    {
        var tags = new List<ChangeTag>();
        var dx = (current.LocationX - old.LocationX) * FeetToMm;
        var dy = (current.LocationY - old.LocationY) * FeetToMm;
        var dz = (current.LocationZ - old.LocationZ) * FeetToMm;
        // Straight-line distance in millimetres. For example, a 0.003 ft move in X alone gives
        // 0.9144 mm, which is below the default 1 mm tolerance, so no Location tag is added unless
        // rotation also changed.
        var delta = Math.Sqrt((dx * dx) + (dy * dy) + (dz * dz));
        var rotDelta = AngleDelta(current.Rotation, old.Rotation);
        // Rotation counts when it changes by more than 0.001. Because delta is never negative, a
        // tolerance of zero or less tags every matched element with Location.
        if (delta >= movementToleranceMm || rotDelta > 0.001) tags.Add(ChangeTag.Location);
        if (old.GeometryFingerprint != current.GeometryFingerprint) tags.Add(ChangeTag.Geometry);
        // Ordinal comparison is case-sensitive, and two nulls compare equal, so no tag is added.
        if (!string.Equals(old.TypeName, current.TypeName, StringComparison.Ordinal)) tags.Add(ChangeTag.Type);
        if (!string.Equals(old.Level, current.Level, StringComparison.Ordinal)) tags.Add(ChangeTag.Level);
        if (!string.Equals(old.Phase, current.Phase, StringComparison.Ordinal)) tags.Add(ChangeTag.Phase);
        var (dimensions, generalParameters) = DetectParameterChanges(old, current);
        if (dimensions) tags.Add(ChangeTag.Dimensions);
        if (generalParameters) tags.Add(ChangeTag.Parameters);
        return SortTags(tags);
    }

    /// <summary>
    /// Shortest angular difference, wrapping at 2π. For a=6.2 and b=0.1, the raw difference is 6.1,
    /// and 2π−6.1 ≈ 0.1832 is returned.
    /// </summary>
    private static double AngleDelta(double a, double b)
    {
        var delta = Math.Abs(a - b) % (Math.PI * 2);
        return Math.Min(delta, (Math.PI * 2) - delta);
    }

    private (bool Dimensions, bool Parameters) DetectParameterChanges(ElementBaseline old, ElementCapture current)
    {
        // Prefer per-parameter dictionaries when available. Changed dimension
        // parameters are tagged Dimensions, all others Parameters. Baselines
        // without dictionaries fall back to the coarse fingerprint comparison.
        if (old.Parameters.Count > 0 || current.Parameters.Count > 0)
        {
            var dimensions = false;
            var parameters = false;
            // A changed dimension key and a changed other key can both appear, so both flags may
            // come back true.
            foreach (var key in ParameterChangeDetector.ChangedKeys(old.Parameters, old.RawParameters, current.Parameters, current.RawParameters))
            {
                if (DimensionParameterClassifier.IsDimensionParameter(key)) dimensions = true;
                else parameters = true;
            }
            return (dimensions, parameters);
        }

        // Without parameter dictionaries, only the Parameters flag can be set; Dimensions stays
        // false.
        var parameterDelta = old.ParameterFingerprint != current.ParameterFingerprint;
        return (false, parameterDelta);
    }

    private static List<ChangeTag> SortTags(List<ChangeTag> tags)
    {
        // Lower numbers sort first, so Type outranks all others. The map covers all seven tags
        // DetectTags can add, so the indexer below finds every one.
        var priority = new Dictionary<ChangeTag, int>{
            [ChangeTag.Type]=1,[ChangeTag.Level]=2,[ChangeTag.Phase]=3,[ChangeTag.Location]=4,[ChangeTag.Dimensions]=5,[ChangeTag.Geometry]=6,[ChangeTag.Parameters]=7};
        // OrderBy is stable, though each tag appears at most once here.
        return tags.OrderBy(t => priority[t]).ToList();
    }

    private static ChangeRecord CreateElementChange(DocumentCapture doc, ElementCapture element, PrimaryChangeType type, IReadOnlyList<ChangeTag> tags, ElementBaseline? old = null)
    {
        // Added records pass no tags, so first is the enum default; the type switch returns the
        // added text before first is used.
        var first = tags.FirstOrDefault();
        var summary = type switch
        {
            PrimaryChangeType.Added => "Element added",
            PrimaryChangeType.Deleted => "Element removed",
            _ => first switch
            {
                ChangeTag.Type => "Type changed",
                ChangeTag.Level => "Level changed",
                ChangeTag.Phase => "Phase changed",
                ChangeTag.Location => "Location changed",
                ChangeTag.Dimensions => "Dimensions changed",
                ChangeTag.Geometry => "Geometry changed",
                ChangeTag.Parameters => "Parameters changed",
                _ => "Modified"
            }
        };
        // Recomputed only when the Location tag is present; if the tag came from rotation alone,
        // the distance can be below the tolerance, even 0 mm.
        double? movementDeltaMm = null;
        if (old is not null && tags.Contains(ChangeTag.Location))
        {
            var dx = (element.LocationX - old.LocationX) * FeetToMm;
            var dy = (element.LocationY - old.LocationY) * FeetToMm;
            var dz = (element.LocationZ - old.LocationZ) * FeetToMm;
            movementDeltaMm = Math.Sqrt((dx * dx) + (dy * dy) + (dz * dz));
        }
        // For added elements, old is null, so OldValue is empty and MovementDeltaMm stays null.
        return new ChangeRecord
        {
            DocumentKey = doc.DocumentKey,
            DocumentName = doc.DisplayName,
            UniqueId = element.UniqueId,
            ElementId = element.ElementId,
            HostLinkInstanceId = element.HostLinkInstanceId,
            PrimaryType = type,
            Tags = tags,
            Category = element.Category,
            ElementName = element.DisplayLabel,
            Description = summary,
            ChangeDetails = ChangeDetailsBuilder.Build(type, tags, old, element),
            OldValue = old?.DisplayLabel ?? string.Empty,
            NewValue = element.DisplayLabel,
            MovementDeltaMm = movementDeltaMm
        };
    }
}
