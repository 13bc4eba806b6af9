/*
 * Reconciles stored segment placements and definitions with connector readings, and returns the
 * new definitions and placements it builds. Reconcile first repairs placements whose owner
 * definition is missing: it builds a definition under that owner's id from the first matching
 * connector reading. It then turns connectors that have no placement into new placements, reusing
 * a definition whose mark matches regardless of case, or creating one. Both passes share the
 * definition lookups, so later steps see earlier results. Readings whose dimensions fail
 * validation are counted in the result rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lormetra.Segments.Domain.ValueObjects;
using Core;
using Model;
using Point3D = Lormetra.Segments.Domain.ValueObjects.Point3D;
using Vector3D = Lormetra.Segments.Domain.ValueObjects.Vector3D;

namespace App.Segments
{
    /// <summary>
    /// Pure domain logic: propagates connector-sourced (actual) dimensions to
    /// segment definitions and segment placements.
    /// </summary>
    public static class SegmentReconciler
    {
        /// <summary>
        /// Fallback geometry for a placement built from a connector without usable placement data:
        /// start at the origin, direction along x, normal along z.
        /// </summary>
        private static readonly Point3D DefaultStart = new Point3D(0.0, 0.0, 0.0);
        private static readonly Vector3D DefaultDirection = new Vector3D(1.0, 0.0, 0.0);
        private static readonly Vector3D DefaultNormal = new Vector3D(0.0, 0.0, 1.0);

        public static ReconcileResult Reconcile(
            IReadOnlyList<Segment2> placements,
            IReadOnlyList<SegmentProfile> definitions,
            IReadOnlyList<ImportedSegment> connectors)
        {
            if (placements == null)   throw new ArgumentNullException(nameof(placements));
            if (definitions == null)  throw new ArgumentNullException(nameof(definitions));
            if (connectors == null)   throw new ArgumentNullException(nameof(connectors));

            // ToDictionary throws if two placements or two definitions share an id.
            var placementsById     = placements.ToDictionary(p => p.Id());
            var definitionsById    = definitions.ToDictionary(d => d.Id());
            var connectorsByRef    = new Dictionary<Guid, ImportedSegment>();
            foreach (var connector in connectors)
            {
                // When several connectors share a segment id, the last one in the list wins this
                // lookup.
                connectorsByRef[connector.SegmentId()] = connector;
            }

            var newDefinitions  = new List<SegmentProfile>();
            var updatedPlacements = new List<Segment2>();
            var baseSkipped     = 0;

            // Working copy of the known definitions. Definitions created below are added here, so
            // later groups, the colour palette and the second pass can see them.
            var reusableDefsById = new Dictionary<Guid, SegmentProfile>(definitionsById);
            // Maps mark to definition id, ignoring case. When several definitions share a mark,
            // the last one wins.
            var definitionsBySignature = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
            foreach (var definition in definitions)
            {
                definitionsBySignature[definition.Mark()] = definition.Id();
            }

            // --- 1. Segment-driven path: placements whose definition is unknown ---
            var segmentDriven = GroupByUnknownDefinition(placements, reusableDefsById);

            // Each group's key is a missing definition id. The new definition reuses that id, so
            // every placement in the group resolves to it without being rewritten.
            foreach (var group in segmentDriven)
            {
                var sourceDefinitionId = group.Key;

                ImportedSegment chosenConnector = null;
                // Picks the first placement in the group, in input order, whose own id has a
                // connector with a non-blank mark. The readings of the other placements are
                // ignored.
                foreach (var placement in group)
                {
                    if (connectorsByRef.TryGetValue(placement.Id(), out var candidate)
                        && candidate.Segment().HasValue
                        && HasText(candidate.Segment().Value.Mark()))
                    {
                        chosenConnector = candidate;
                        break;
                    }
                }

                SegmentReading? chosenActual = chosenConnector?.Segment();
                // No placement in the group has a usable reading, so the group is left as it is.
                // Unlike a failed capture, it is not counted as skipped.
                if (!chosenActual.HasValue)
                {
                    continue;
                }
                var actual = chosenActual.Value;

                if (!TryCapture(actual, out var dims))
                {
                    baseSkipped++;
                    continue;
                }

                var newDef = CreateDefinition(sourceDefinitionId, actual, dims, reusableDefsById.Values);
                newDefinitions.Add(newDef);
                reusableDefsById[newDef.Id()] = newDef;
                // An existing definition with the same mark keeps its lookup entry, so the second
                // pass links to that definition rather than to this repaired one.
                if (!definitionsBySignature.ContainsKey(newDef.Mark()))
                {
                    definitionsBySignature[newDef.Mark()] = newDef.Id();
                }
            }

            // --- 2. Connector-driven path: brand new segment, no placement yet ---
            foreach (var connector in connectors)
            {
                // Only connectors without a placement are handled here. Each new placement is
                // recorded in placementsById, so a later connector with the same id is skipped
                // too.
                if (placementsById.ContainsKey(connector.SegmentId()))
                {
                    continue;
                }
                SegmentReading? reading = connector.Segment();
                if (!reading.HasValue || !HasText(reading.Value.Mark()))
                {
                    baseSkipped++;
                    continue;
                }
                var actualRaw = reading.Value;

                if (!TryCapture(actualRaw, out var dims))
                {
                    baseSkipped++;
                    continue;
                }

                // The lookup uses the trimmed mark, which matches how CreateDefinition stores
                // codes. For example, a reading marked " b1 " finds a definition marked B1.
                if (!definitionsBySignature.TryGetValue(actualRaw.Mark().Trim(), out var definitionId)
                    || !reusableDefsById.ContainsKey(definitionId))
                {
                    // A new definition here gets a fresh id and overwrites the mark entry. Further
                    // connectors with the same mark then share it instead of creating another.
                    var newDef = CreateDefinition(Guid.NewGuid(), actualRaw, dims, reusableDefsById.Values);
                    newDefinitions.Add(newDef);
                    reusableDefsById[newDef.Id()] = newDef;
                    definitionsBySignature[newDef.Mark()] = newDef.Id();
                    definitionId = newDef.Id();
                }

                var placement = CreateSegmentFromConnector(connector.SegmentId(), definitionId, connector, actualRaw);
                updatedPlacements.Add(placement);
                placementsById[placement.Id()] = placement;
            }

            if (newDefinitions.Count == 0 && updatedPlacements.Count == 0)
            {
                // When nothing was produced, the shared empty instance is returned only if nothing
                // was skipped. Otherwise the skip count is still reported.
                return baseSkipped == 0 ? ReconcileResult.Empty() : new ReconcileResult(Array.Empty<SegmentProfile>(), Array.Empty<Segment2>(), baseSkipped);
            }

            return new ReconcileResult(newDefinitions, updatedPlacements, baseSkipped);
        }

        private static IEnumerable<IGrouping<Guid, Segment2>> GroupByUnknownDefinition(
            IReadOnlyList<Segment2> placements,
            Dictionary<Guid, SegmentProfile> definitionsById)
        {
            // Placements are grouped by owner id, in order of first appearance. The grouping is
            // built when Reconcile starts enumerating, so definitions added during that loop do
            // not change the groups.
            return placements
                .Where(p => !definitionsById.ContainsKey(p.OwnerId()))
                .GroupBy(p => p.OwnerId());
        }

        private static SegmentProfile CreateDefinition(
            Guid id,
            SegmentReading actual,
            Dimensions dims,
            IEnumerable<SegmentProfile> existingDefinitions)
        {
            // The palette includes the colours of definitions created earlier in the same
            // Reconcile call, because callers pass the working lookup.
            var palette = existingDefinitions.Select(d => d.Color());
            var color = PaletteAssigner.AssignColors(palette);
            // The mark is trimmed, so the stored code and the lookup key carry no surrounding
            // whitespace.
            var code = actual.Mark().Trim();

            // A blank caption or description is stored as null rather than as whitespace.
            return new SegmentProfile(
                id,
                code,
                string.IsNullOrWhiteSpace(actual.Caption) ? null : actual.Caption,
                SegmentKind.Generic,
                dims,
                color,
                0,
                null,
                string.IsNullOrWhiteSpace(actual.Description) ? null : actual.Description,
                actual.Material(),
                actual.ColorCode(),
                SegmentProfile.GetDefaultColor(),
                InstanceMode.Unique);
        }

        private static Segment2 CreateSegmentFromConnector(
            Guid placementId,
            Guid definitionId,
            ImportedSegment connector,
            SegmentReading actual)
        {
            var start = DefaultStart;
            var direction = DefaultDirection;
            var normal = DefaultNormal;
            var length = actual.Length();

            // Only known placement geometry overrides the defaults; a zero-length
            // vector keeps the default direction or normal.
            PlacementReading? placementReading = connector.Placement();
            // When placement data is present, its start is always taken as given. Its length
            // replaces the reading's length only when it is positive.
            if (placementReading.HasValue)
            {
                var geometry = placementReading.Value;
                if (!geometry.Direction().IsZeroLength)
                {
                    direction = geometry.Direction();
                }
                if (!geometry.Axis().IsZeroLength)
                {
                    normal = geometry.Axis();
                }
                start = geometry.Start();
                if (geometry.Length() > 0.0)
                {
                    length = geometry.Length();
                }
            }

            // A zero or negative value falls back to the reading's own size.
            if (length <= 0.0)
            {
                length = actual.Length();
            }

            // The timestamp is the current UTC time, so two runs over the same input give
            // placements that differ in that field.
            return new Segment2(
                placementId,
                definitionId,
                start,
                direction,
                normal,
                length,
                false,
                0.0,
                DateTime.UtcNow,
                actual.ColorCode(),
                SegmentProfile.GetDefaultColor(),
                0.0,
                null);
        }

        /// <summary>
        /// Only an ArgumentOutOfRangeException from the Dimensions constructor marks the reading as
        /// unusable. Any other exception propagates out of Reconcile.
        /// </summary>
        private static bool TryCapture(SegmentReading actual, out Dimensions dims)
        {
            try
            {
                dims = new Dimensions(actual.Length(), actual.Width(), actual.Height());
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                dims = default(Dimensions);
                return false;
            }
        }

        private static bool HasText(string value) => !string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Output of Reconcile: the definitions and placements to add, and the number of groups or
    /// connectors skipped for an unusable reading.
    /// </summary>
    public sealed class ReconcileResult
    {
        /// <summary>
        /// Shared instance returned by Empty, with empty arrays and a zero count.
        /// </summary>
        private static readonly ReconcileResult EmptyResult =
            new ReconcileResult(Array.Empty<SegmentProfile>(), Array.Empty<Segment2>(), 0);

        private readonly IReadOnlyList<SegmentProfile> definitions;
        private readonly IReadOnlyList<Segment2> links;
        private readonly int unmatchedCount;

        public ReconcileResult(
            IReadOnlyList<SegmentProfile> definitions,
            IReadOnlyList<Segment2> placements,
            int baseSkippedCount)
        {
            this.definitions = definitions ?? throw new ArgumentNullException(nameof(definitions));
            links = placements ?? throw new ArgumentNullException(nameof(placements));
            unmatchedCount = baseSkippedCount;
        }

        public IReadOnlyList<SegmentProfile> Definitions() => definitions;
        public IReadOnlyList<Segment2> Links() => links;
        public int UnmatchedCount() => unmatchedCount;

        /// <summary>
        /// Ignores UnmatchedCount, so a result that only reports skipped readings still counts as
        /// empty.
        /// </summary>
        public bool IsEmpty() => Definitions().Count == 0 && Links().Count == 0;

        public static ReconcileResult Empty() => EmptyResult;
    }

    /// <summary>
    /// Carries a connector's identity alongside its Revit-sourced actual and
    /// geometry values.
    /// </summary>
    public sealed class ImportedSegment
    {
        private readonly Guid segmentId;
        private readonly SegmentReading? segment;
        private readonly PlacementReading? placement;

        public ImportedSegment(Guid segmentId, SegmentReading? segment, PlacementReading? placement)
        {
            // An empty id is rejected. Either reading may be null, and Reconcile treats a null
            // reading as nothing to import.
            if (segmentId == Guid.Empty)
            {
                throw new ArgumentException("Connector reference id cannot be empty.", nameof(segmentId));
            }
            this.segmentId = segmentId;
            this.segment = segment;
            this.placement = placement;
        }

        public Guid SegmentId() => segmentId;
        public SegmentReading? Segment() => segment;
        public PlacementReading? Placement() => placement;
    }
}
