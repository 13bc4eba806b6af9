using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Storage
{
    /// <summary>
    /// Pure decision logic for the catalog-integrity restore (the "self-heal":
    /// rebuild the SegmentDefinition catalog from the surviving plate-level
    /// placement entities after a wipe).
    ///
    /// Rules:
    /// - Definitions that already exist are left untouched.
    /// - Live segments whose DefinitionId is missing from the catalog get
    ///   their definition rebuilt, under that same id, from a plate found
    ///   via one of the segments.
    /// - Each plate without a live segment yields a new segment
    ///   referencing the definition matched by mark, or a newly built one,
    ///   with the plate placement's direction/normal/start-point when present.
    ///
    /// Pure: no I/O, no dialogs.
    /// </summary>
    public static class CatalogIntegrityHealLogic
    {
        /// <summary>Fallback placement used when a plate carries none.</summary>
        private static readonly Point3D DefaultStart = new Point3D(0, 0, 0);
        private static readonly Vector3D DefaultDirection = new Vector3D(1, 0, 0);
        private static readonly Vector3D DefaultNormal = new Vector3D(0, 0, 1);

        /// <summary>
        /// Build the rebuild plan.
        /// </summary>
        /// <param name="existingSegments">Live segments from the current catalog.</param>
        /// <param name="existingDefinitions">Live definitions from the current catalog.</param>
        /// <param name="plates">Every readable segment plate in the model.</param>
        public static CatalogIntegrityHealPlan Plan(
            IReadOnlyList<Segment> existingSegments,
            IReadOnlyList<SegmentDefinition> existingDefinitions,
            IReadOnlyList<CatalogIntegrityPlateInfo> plates)
        {
            if (existingSegments == null) throw new ArgumentNullException(nameof(existingSegments));
            if (existingDefinitions == null) throw new ArgumentNullException(nameof(existingDefinitions));
            if (plates == null) throw new ArgumentNullException(nameof(plates));

            // ToDictionary throws ArgumentException on a repeated id, so both input lists must
            // have unique ids.
            var segmentsById = existingSegments.ToDictionary(s => s.Id);
            var definitionsById = existingDefinitions.ToDictionary(d => d.Id);
            var platesBySegment = new Dictionary<Guid, CatalogIntegrityPlateInfo>();
            // With several plates for one segment, the last one in the list wins here. Pass 2
            // walks the list itself and keeps the first.
            foreach (var p in plates) platesBySegment[p.SegmentId] = p;

            var definitionsToSave = new List<SegmentDefinition>();
            var segmentsToSave = new List<Segment>();
            var skipped = 0;

            // Working catalog: existing definitions plus anything rebuilt so
            // far, so the palette-color rule and the name-matching below see
            // the same picture.
            var workingDefinitionsById = new Dictionary<Guid, SegmentDefinition>(definitionsById);
            // Marks match ignoring case, so "a1" and "A1" resolve to one definition. When two
            // existing definitions share a mark, the later one wins.
            var workingDefinitionIdByName = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
            foreach (var d in existingDefinitions) workingDefinitionIdByName[d.Mark] = d.Id;

            // Pass 1: live segments whose DefinitionId is orphaned.
            var orphanGroups = LiveSegmentsWithOrphanDefinitions(existingSegments, workingDefinitionsById);
            // GroupBy reads every segment when this loop starts, so definitions added inside the
            // loop do not change which groups exist.
            foreach (var group in orphanGroups)
            {
                // The key is the missing DefinitionId. Rebuilding under it makes every segment in
                // the group resolve again without rewriting those segments.
                var missingDefinitionId = group.Key;
                CatalogIntegrityPlateInfo anyPlate = null;
                foreach (var segment in group)
                {
                    // The first segment in the group with a readable plate and a non-blank mark
                    // decides the definition's shape.
                    if (platesBySegment.TryGetValue(segment.Id, out var plate) &&
                        plate.Parameters.HasValue &&
                        IsValidMark(plate.Parameters.Value.Mark))
                    {
                        anyPlate = plate;
                        break;
                    }
                }

                // Not counted as skipped, because no plate was read for this group.
                if (anyPlate?.Parameters is null)
                {
                    continue; // we don't know what shape the definition has
                }

                var p = anyPlate.Parameters.Value;
                if (!TryBuildDimensions(p, out var dims))
                {
                    skipped++;
                    continue;
                }

                var rebuilt = CreateRebuiltDefinition(missingDefinitionId, p, dims, workingDefinitionsById.Values);
                definitionsToSave.Add(rebuilt);
                // Adding it to the working catalog lets later palette picks see its color and lets
                // pass 2 match it by mark.
                workingDefinitionsById[rebuilt.Id] = rebuilt;
                // An existing definition keeps its claim on a mark; the rebuilt one is then
                // reachable only by id.
                if (!workingDefinitionIdByName.ContainsKey(rebuilt.Mark))
                    workingDefinitionIdByName[rebuilt.Mark] = rebuilt.Id;
            }

            // Pass 2: plates without a live segment.
            foreach (var plate in plates)
            {
                // Plates of live segments produce nothing here, including segments whose
                // definition pass 1 rebuilt.
                if (segmentsById.ContainsKey(plate.SegmentId)) continue;
                if (!plate.Parameters.HasValue || !IsValidMark(plate.Parameters.Value.Mark))
                {
                    skipped++;
                    continue;
                }

                var p = plate.Parameters.Value;
                if (!TryBuildDimensions(p, out var dims))
                {
                    skipped++;
                    continue;
                }

                // Resolve the definition by name (Pass 1 may have rebuilt it);
                // otherwise build one.
                Guid definitionId;
                // A mark entry pointing at an id absent from the working catalog counts as
                // unmatched.
                if (!workingDefinitionIdByName.TryGetValue(p.Mark.Trim(), out definitionId) ||
                    !workingDefinitionsById.TryGetValue(definitionId, out _))
                {
                    var rebuilt = CreateRebuiltDefinition(Guid.NewGuid(), p, dims, workingDefinitionsById.Values);
                    definitionsToSave.Add(rebuilt);
                    workingDefinitionsById[rebuilt.Id] = rebuilt;
                    // Later plates with the same mark, in any case, reuse this definition instead
                    // of building another.
                    workingDefinitionIdByName[rebuilt.Mark] = rebuilt.Id;
                    definitionId = rebuilt.Id;
                }

                var segment = CreateRebuiltSegment(plate.SegmentId, definitionId, plate, p);
                segmentsToSave.Add(segment);
                // Registering the new segment makes a later plate with the same SegmentId hit the
                // check above and be ignored.
                segmentsById[segment.Id] = segment;
            }

            // The Empty singleton is returned only when nothing was skipped, so callers can still
            // report unreadable plates when there is nothing to write.
            if (definitionsToSave.Count == 0 && segmentsToSave.Count == 0)
                return skipped == 0 ? CatalogIntegrityHealPlan.Empty : new CatalogIntegrityHealPlan(Array.Empty<SegmentDefinition>(), Array.Empty<Segment>(), skipped);

            return new CatalogIntegrityHealPlan(definitionsToSave, segmentsToSave, skipped);
        }

        private static IEnumerable<IGrouping<Guid, Segment>> LiveSegmentsWithOrphanDefinitions(
            IReadOnlyList<Segment> existingSegments,
            Dictionary<Guid, SegmentDefinition> definitionsById)
        {
            return from segment in existingSegments
                   where !definitionsById.ContainsKey(segment.DefinitionId)
                   group segment by segment.DefinitionId;
        }

        private static SegmentDefinition CreateRebuiltDefinition(
            Guid newId,
            CatalogIntegrityPlateParams p,
            Dimensions dims,
            IEnumerable<SegmentDefinition> existingDefinitions)
        {
            // The color is chosen against every definition in the working catalog, rebuilt ones
            // included.
            var paletteColor = SegmentColorPalette.ForNewType(existingDefinitions.Select(d => d.Color));
            // The mark is trimmed, and a blank description or unfolded width becomes null. Kind,
            // transparency, image path and construction color do not come from the plate, so fixed
            // values are used.
            return new SegmentDefinition(
                id: newId,
                mark: p.Mark.Trim(),
                description: string.IsNullOrWhiteSpace(p.Description) ? null : p.Description,
                kind: SegmentType.Generic,
                dimensions: dims,
                color: paletteColor,
                transparency: 0,
                imagePath: null,
                unfoldedWidth: string.IsNullOrWhiteSpace(p.UnfoldedWidth) ? null : p.UnfoldedWidth,
                scheduleGroup: p.ScheduleGroup,
                ralCode: p.RalCode,
                constructionColor: SegmentDefinition.DefaultConstructionColor,    // always start from defaults
                lengthInheritanceMode: LengthInheritanceMode.Shared);
        }

        private static Segment CreateRebuiltSegment(
            Guid segmentId,
            Guid definitionId,
            CatalogIntegrityPlateInfo plate,
            CatalogIntegrityPlateParams definitionParams)
        {
            var start = DefaultStart;
            var direction = DefaultDirection;
            var normal = DefaultNormal;
            var length = definitionParams.Length;

            // Each placement field is checked on its own. A zero-length direction or normal falls
            // back to its default, and a non-positive length falls back to the definition length.
            // The start point is always taken as is.
            if (plate.Placement.HasValue)
            {
                var placement = plate.Placement.Value;
                if (!placement.Direction.IsZeroLength) direction = placement.Direction;
                if (!placement.Normal.IsZeroLength) normal = placement.Normal;
                start = placement.StartPoint;
                if (placement.LengthFeet > 0) length = placement.LengthFeet;
            }

            if (length <= 0) length = definitionParams.Length;

            // The creation time is the planning time, since plates carry no placement time.
            return new Segment(
                id: segmentId,
                definitionId: definitionId,
                startPoint: start,
                direction: direction,
                normal: normal,
                length: length,
                isWidthMirrored: false,
                overlap: 0.0,
                createdAtUtc: DateTime.UtcNow,
                ralCode: definitionParams.RalCode,
                constructionColor: SegmentDefinition.DefaultConstructionColor);
        }

        private static bool TryBuildDimensions(CatalogIntegrityPlateParams p, out Dimensions dims)
        {
            // Only ArgumentOutOfRangeException marks bad dimensions. Any other exception from
            // Dimensions propagates out of Plan.
            try
            {
                dims = new Dimensions(p.Length, p.Width, p.Thickness);
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                dims = default;
                return false;
            }
        }

        /// <summary>
        /// Whitespace-only marks are invalid, matching the trim applied when a definition is built.
        /// </summary>
        private static bool IsValidMark(string mark) => !string.IsNullOrWhiteSpace(mark);
    }

    /// <summary>
    /// Result of <see cref="CatalogIntegrityHealLogic.Plan"/>.
    /// </summary>
    public sealed class CatalogIntegrityHealPlan
    {
        public CatalogIntegrityHealPlan(
            IReadOnlyList<SegmentDefinition> definitionsToSave,
            IReadOnlyList<Segment> segmentsToSave,
            int skippedPlates)
        {
            DefinitionsToSave = definitionsToSave ?? throw new ArgumentNullException(nameof(definitionsToSave));
            SegmentsToSave = segmentsToSave ?? throw new ArgumentNullException(nameof(segmentsToSave));
            SkippedPlates = skippedPlates;
        }

        public IReadOnlyList<SegmentDefinition> DefinitionsToSave { get; }
        public IReadOnlyList<Segment> SegmentsToSave { get; }
        /// <summary>
        /// Not part of IsEmpty, so a plan with nothing to write can still report skipped plates.
        /// </summary>
        public int SkippedPlates { get; }

        /// <summary>True when there is nothing to write.</summary>
        public bool IsEmpty => DefinitionsToSave.Count == 0 && SegmentsToSave.Count == 0;

        /// <summary>Predefined empty-plan singleton.</summary>
        public static CatalogIntegrityHealPlan Empty { get; } =
            new CatalogIntegrityHealPlan(Array.Empty<SegmentDefinition>(), Array.Empty<Segment>(), 0);
    }

    /// <summary>
    /// Per-plate input. Carries only what the pure logic needs.
    /// </summary>
    public sealed class CatalogIntegrityPlateInfo
    {
        public CatalogIntegrityPlateInfo(
            Guid segmentId,
            CatalogIntegrityPlateParams? parameters,
            CatalogIntegrityPlatePlacement? placement)
        {
            // Plates are keyed by SegmentId, so an empty id is rejected here.
            if (segmentId == Guid.Empty) throw new ArgumentException("segmentId required", nameof(segmentId));
            SegmentId = segmentId;
            Parameters = parameters;
            Placement = placement;
        }

        public Guid SegmentId { get; }
        /// <summary>
        /// Null means the plate's parameters could not be read. Pass 2 counts such a plate as
        /// skipped.
        /// </summary>
        public CatalogIntegrityPlateParams? Parameters { get; }
        public CatalogIntegrityPlatePlacement? Placement { get; }
    }

    /// <summary>Neutral plate-parameter values consumed by the heal logic.</summary>
    public readonly record struct CatalogIntegrityPlateParams(
        string Mark,
        string? Description,
        double Length,
        double Width,
        double Thickness,
        string? UnfoldedWidth,
        string ScheduleGroup,
        string RalCode);

    /// <summary>Neutral plate-placement values consumed by the heal logic.</summary>
    public readonly record struct CatalogIntegrityPlatePlacement(
        Point3D StartPoint,
        Vector3D Direction,
        Vector3D Normal,
        double LengthFeet);
}
