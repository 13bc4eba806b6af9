/*
 * Collects every segment that has both a known type and a rendered plate, splits them by the
 * plate's "Include in schedule" value, then groups them by schedule group and by a type, length,
 * RAL and colour key. The included ones give the per-group entries, the plate lists per type and
 * the plate counts per group, and the excluded ones give a single list of entries. All of these
 * are returned together in one LookupTables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Storage;

namespace App.FaceCorners
{
    /// <summary>
    /// Reads the placed segments as the schedules see them: each rendered plate's "Include in
    /// schedule" and schedule group parameters, grouped by type, effective length, RAL code and
    /// colour.
    /// </summary>
    internal static class ParameterReader
    {
        /// <summary>
        /// A plate whose include value cannot be read counts as included; only a value read as
        /// false excludes it.
        /// </summary>
        public static bool ReadIncludeInSchedule(Element element, SegmentWriter writer) =>
            !writer.TryReadIncludeInSchedule(element, out bool include) || include;

        /// <summary>
        /// Returns the out value whether or not the read succeeded.
        /// </summary>
        public static string ReadScheduleGroup(Element element, SegmentWriter writer)
        {
            writer.TryReadScheduleGroup(element, out string group);
            return group;
        }

        /// <summary>
        /// Reads only plates that the refreshed index maps to live elements, so deleted or
        /// unrendered plates never reach a table.
        /// </summary>
        public static LookupTables Build(
            Document document,
            PlateIndex plateIndex,
            ElementLinker link,
            ISegmentRepository segments,
            ISegmentDefinitionRepository definitions,
            SegmentWriter writer)
        {
            // Refreshes the plate index before any TryGetElementId call below depends on it.
            plateIndex.Ensure(document, link);
            Dictionary<Guid, SegmentDefinition> definitionsById = definitions.GetAll().ToDictionary(d => d.Id);
            var included = new List<(string Group, SegmentDefinition Definition, Segment Segment, PlateId Plate)>();
            var excluded = new List<(SegmentDefinition Definition, Segment Segment, PlateId Plate)>();
            foreach (Segment segment in segments.GetAll())
            {
                // A segment whose type is no longer stored is skipped and appears in neither the
                // included nor the excluded list.
                if (!definitionsById.TryGetValue(segment.DefinitionId, out SegmentDefinition definition))
                {
                    continue;
                }

                // A segment whose plate is not rendered has no row in any schedule.
                if (!plateIndex.TryGetElementId(segment.Id, out ElementId plateId) || document.GetElement(plateId) is not Element element)
                {
                    continue;
                }

                var plate = new PlateId(plateId.Value);
                bool include = ReadIncludeInSchedule(element, writer);
                string group = ReadScheduleGroup(element, writer);

                if (include)
                {
                    included.Add((group, definition, segment, plate));
                }
                else
                {
                    excluded.Add((definition, segment, plate));
                }
            }

            // Group names are compared ordinally, so "A" and "a" make two groups. Within a group,
            // two plates of the same type with effective lengths 2.0 and 2.5 give two entries of
            // count 1; the same length, RAL and colour give one entry of count 2.
            var entriesByGroup = included
                .GroupBy(i => i.Group, StringComparer.Ordinal)
                .ToDictionary(
                    g => g.Key,
                    g => g.GroupBy(i => Key(i.Definition, i.Segment))
                        .Select(k => new ScheduleGroupCatalogEntry(
                            k.First().Definition, k.Count(), k.Select(i => i.Plate).ToList(), k.Select(i => i.Segment.Id).ToList(),
                            k.Key.Length, k.Key.Ral, k.Key.Color))
                        .ToList(),
                    StringComparer.Ordinal);
            var excludedEntries = excluded
                .GroupBy(i => Key(i.Definition, i.Segment))
                .Select(k => new ExcludedTypeCatalogEntry(
                    k.First().Definition, k.Count(), k.Select(i => i.Plate).ToList(), k.Select(i => i.Segment.Id).ToList(),
                    k.Key.Length, k.Key.Ral, k.Key.Color))
                .ToList();
            // Keyed by type id only and built from included plates, so a type whose plates are all
            // excluded has no key here.
            var platesByGuid = included
                .GroupBy(i => i.Definition.Id)
                .ToDictionary(g => g.Key, g => g.Select(i => i.Plate).ToList());
            var plateCountByGroup = included
                .GroupBy(i => i.Group, StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => g.Count(), StringComparer.Ordinal);
            return new LookupTables(excludedEntries, platesByGuid, entriesByGroup, plateCountByGroup);
        }

        /// <summary>
        /// The RAL falls back to the type's own code when the segment-level resolve gives null.
        /// Lengths are matched by exact double equality.
        /// </summary>
        private static (Guid Type, double Length, string Ral, SegmentColor Color) Key(SegmentDefinition definition, Segment segment) =>
            (definition.Id,
             SegmentEffectiveLength.Resolve(segment, definition),
             SegmentEffectiveRal.Resolve(segment, definition) ?? definition.RalCode,
             SegmentEffectiveConstructionColor.Resolve(segment, definition));
    }
}
