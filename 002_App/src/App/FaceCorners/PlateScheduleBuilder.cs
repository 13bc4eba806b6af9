/*
 * Builds a snapshot of the plate schedule catalog from three sources: the catalog service's
 * entries, lookup tables read from the Revit document, and schedule groups found from those
 * tables. The constructor only stores its collaborators and rejects any null one. Build does all
 * of its work on each call and keeps no state between calls.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using App.Updates;
using Lormetra.Segments.Commands;
using Lormetra.Segments.Domain.ValueObjects;
namespace App.FaceCorners
{
    public sealed class PlateScheduleBuilder
    {
        readonly Document _document;
        readonly ISegmentDefinitionCatalogService _catalogService;
        readonly ISegmentRepository _segments;
        readonly ISegmentDefinitionRepository _definitions;
        readonly PlateIndex _plateIndex;
        readonly ElementLinker _link;
        readonly SegmentWriter _writer;

        public PlateScheduleBuilder(
            Document document,
            ISegmentDefinitionCatalogService catalogService,
            ISegmentRepository segments,
            ISegmentDefinitionRepository definitions,
            PlateIndex plateIndex,
            ElementLinker link,
            SegmentWriter writer)
        {
            // Each null check throws with a message taken from the resource table rather than a
            // literal string.
            _document       = document       ?? throw new ArgumentNullException(global::Resources.StringTable.CachedText023());
            _catalogService = catalogService ?? throw new ArgumentNullException(global::Resources.StringTable.CachedText322());
            _segments       = segments       ?? throw new ArgumentNullException(global::Resources.StringTable.CachedText044());
            _definitions    = definitions    ?? throw new ArgumentNullException(global::Resources.StringTable.CachedText045());
            _plateIndex     = plateIndex     ?? throw new ArgumentNullException(global::Resources.StringTable.CachedText207());
            _link           = link           ?? throw new ArgumentNullException(global::Resources.StringTable.CachedText115());
            _writer         = writer         ?? throw new ArgumentNullException(global::Resources.StringTable.CachedText157());
        }

        public CatalogSnapshot Build()
        {
            IReadOnlyList<SegmentDefinitionCatalogEntry> catalog = _catalogService.GetEntries();

            // ToDictionary throws if two definitions share an Id, so duplicate ids stop the build
            // here.
            Dictionary<System.Guid, SegmentDefinition> definitionsById = _definitions.GetAll().ToDictionary(p => p.Id);
            // The lookup tables are built once per call and reused below, so the authored data and
            // the discovered groups come from the same reading of the document.
            LookupTables lookup = ParameterReader.Build(_document, _plateIndex, _link, _segments, _definitions, _writer);

            // Groups are ordered by key with a case-insensitive ordinal comparison, and empty
            // groups are dropped after wrapping, so a group appears only if it has at least one
            // entry.
            var authored = new PlateCatalogSelectionData(
                lookup.EntriesByGroup()
                    .OrderBy(kv => kv.Key, System.StringComparer.OrdinalIgnoreCase)
                    .Select(kv => new ScheduleGroupCatalogSection(kv.Key, kv.Value))
                    .Where(g => g.Entries.Count > 0)
                    .ToList(),
                lookup.Segments(),
                lookup.PlatesByGuid().ToDictionary(
                    kv => kv.Key,
                    kv => (IReadOnlyList<PlateId>)kv.Value.AsReadOnly()));

            // Discovery gets the same lookup and definitions map, so group info matches the
            // authored selection data.
            IReadOnlyList<SegmentScheduleGroupInfo> scheduleGroups = CreateScheduleCommand.DiscoverGroups(_document, lookup, definitionsById);

            return new CatalogSnapshot(catalog, authored, scheduleGroups);
        }
    }
}
