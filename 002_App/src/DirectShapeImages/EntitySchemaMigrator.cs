/*
 * Moves segment data held in an older Extensible Storage schema on a document's DataStorage
 * elements to the current schema. A storage counts as legacy when it has no current entity but a
 * legacy entity can be read from it. Migration first gathers every readable SegmentProfile keyed
 * by id. It then rebuilds each legacy segment with its owner's profile, writes the new entity and
 * deletes the old one.
 */
using System;
using System.Collections.Generic;
using App.Segments;
using App.Updates;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Model;
using Resources;

namespace DirectShapeImages
{
    public sealed class EntitySchemaMigrator : ICleanupTask
    {
        private const string FieldLength = "Length";
        private const string FieldRalCode = "RalCode";
        private const string FieldImagePath = "ImagePath";
        private readonly EntitySchemaMapper _schema;
        private readonly DefinitionLocator _definitionSchema;

        public EntitySchemaMigrator(EntitySchemaMapper schema, DefinitionLocator definitionSchema)
        {
            _schema = schema ?? throw new ArgumentNullException(StringTable.CachedString777());
            _definitionSchema = definitionSchema ?? throw new ArgumentNullException(StringTable.CachedString779());
        }

        public string Label => StringTable.CachedString780();

        /// <summary>
        /// Stops at the first legacy storage found, so a document with no DataStorage elements
        /// returns false.
        /// </summary>
        public bool HasMigratableStorage(Document document)
        {
            foreach (var storage in DataStorageQuery.GetDataStorages(document))
            {
                if (IsLegacyStorage(storage))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns how many storages were migrated; storages that were skipped or whose legacy read
        /// fails are not counted.
        /// </summary>
        public int MigrateEntities(Document document)
        {
            var definitions = LoadDefinitions(document);
            var migrated = 0;

            foreach (var storage in DataStorageQuery.GetDataStorages(document))
            {
                if (!IsLegacyStorage(storage))
                    continue;
                if (!_schema.TryReadLegacyEntity(storage, out Segment2 segment, out Schema schema))
                    continue;
                // When no profile has the segment's owner id, definition stays null and is passed
                // on as null.
                definitions.TryGetValue(segment.OwnerId(), out SegmentProfile definition);
                // These flags tell ApplyDefinition which fields the old schema actually carried.
                var hasLength = HasField(schema, StringTable.CachedText073());
                var hasRal = HasField(schema, StringTable.CachedText062());
                var hasImagePath = HasField(schema, StringTable.CachedText060());
                var migratedSegment = DefinitionApplier.ApplyDefinition(segment, definition, hasLength, hasRal, hasImagePath);
                // The new entity is written before the legacy one is deleted, so the segment data
                // is not left with no entity between the two steps.
                storage.SetEntity(_schema.CreateEntity(migratedSegment));
                storage.DeleteEntity(schema);
                migrated++;
            }

            return migrated;
        }

        /// <summary>
        /// If two storages hold profiles with the same id, the one read later replaces the earlier
        /// one.
        /// </summary>
        private static Dictionary<Guid, SegmentProfile> LoadDefinitions(Document document)
        {
            var schema = new DefinitionLocator();
            var definitions = new Dictionary<Guid, SegmentProfile>();

            foreach (var storage in DataStorageQuery.GetDataStorages(document))
            {
                if (schema.TryRead(storage, out SegmentProfile definition))
                    definitions[definition.Id()] = definition;
            }

            return definitions;
        }

        /// <summary>
        /// Field names are matched ordinally, so the comparison is case-sensitive.
        /// </summary>
        private static bool HasField(Schema schema, string fieldName)
        {
            foreach (Field field in schema.ListFields())
            {
                if (string.Equals(field.FieldName, fieldName, StringComparison.Ordinal))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Storages that already hold a current entity fail this test, so running the migration a
        /// second time migrates nothing.
        /// </summary>
        private bool IsLegacyStorage(DataStorage storage)
        {
            return !_schema.HasCurrentEntity(storage) && _schema.TryReadLegacyEntity(storage, out Segment2 _, out Schema _);
        }
    }
}
