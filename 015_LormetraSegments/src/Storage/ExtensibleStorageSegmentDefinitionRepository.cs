using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;
using static Lormetra.Segments.Storage.SegmentStorageSchemas;

namespace Lormetra.Segments.Storage;

/// <summary>
/// Segment types kept in the document: one DataStorage element per type, holding one entity of the
/// definition schema. Writes need the caller's open transaction.
/// </summary>
public sealed class ExtensibleStorageSegmentDefinitionRepository : ISegmentDefinitionRepository
{
    private readonly Document _document;

    public ExtensibleStorageSegmentDefinitionRepository(Document document)
    {
        _document = document ?? throw new ArgumentNullException(nameof(document));
    }

    public void Save(SegmentDefinition definition)
    {
        if (definition == null) throw new ArgumentNullException(nameof(definition));
        var storage = FindStorage(definition.Id) ?? DataStorage.Create(_document);
        var entity = new Autodesk.Revit.DB.ExtensibleStorage.Entity(SegmentStorageSchemas.Definition);
        entity.Set("Id", definition.Id.ToString());
        entity.Set("Mark", definition.Mark);
        entity.Set("Description", definition.Description ?? string.Empty);
        entity.Set("Dimensions", Text(definition.Dimensions.Length, definition.Dimensions.Width, definition.Dimensions.Thickness));
        entity.Set("Color", Text(definition.Color));
        entity.Set("Transparency", definition.Transparency.ToString());
        entity.Set("ImagePath", definition.ImagePath ?? string.Empty);
        entity.Set("UnfoldedWidth", definition.UnfoldedWidth ?? string.Empty);
        entity.Set("ScheduleGroup", definition.ScheduleGroup);
        entity.Set("RalCode", definition.RalCode);
        entity.Set("ConstructionColor", Text(definition.ConstructionColor));
        entity.Set("LengthInheritanceMode", definition.LengthInheritanceMode.ToString());
        storage.SetEntity(entity);
    }

    public IReadOnlyList<SegmentDefinition> GetAll() => Storages().Select(s => Read(s.Entity)).ToList();

    public SegmentDefinition FindById(Guid id) => FindStorage(id) is { } storage ? Read(storage.GetEntity(SegmentStorageSchemas.Definition)) : null;

    public void Delete(Guid id)
    {
        if (FindStorage(id) is { } storage) _document.Delete(storage.Id);
    }

    private DataStorage FindStorage(Guid id) =>
        Storages().Where(s => s.Entity.Get<string>("Id") == id.ToString()).Select(s => s.Storage).FirstOrDefault();

    private IEnumerable<(DataStorage Storage, Autodesk.Revit.DB.ExtensibleStorage.Entity Entity)> Storages() =>
        new FilteredElementCollector(_document).OfClass(typeof(DataStorage)).Cast<DataStorage>()
            .Select(s => (s, s.GetEntity(SegmentStorageSchemas.Definition))).Where(p => p.Item2.IsValid());

    private static SegmentDefinition Read(Autodesk.Revit.DB.ExtensibleStorage.Entity entity)
    {
        var size = Numbers(entity.Get<string>("Dimensions"));
        return new SegmentDefinition(
            Guid.Parse(entity.Get<string>("Id")),
            entity.Get<string>("Mark"),
            NullIfEmpty(entity.Get<string>("Description")),
            SegmentType.Generic,
            new Dimensions(size[0], size[1], size[2]),
            Color(entity.Get<string>("Color")) ?? SegmentColor.Default,
            int.TryParse(entity.Get<string>("Transparency"), out var transparency) ? transparency : SegmentDefinition.DefaultTransparency,
            NullIfEmpty(entity.Get<string>("ImagePath")),
            NullIfEmpty(entity.Get<string>("UnfoldedWidth")),
            entity.Get<string>("ScheduleGroup"),
            entity.Get<string>("RalCode"),
            Color(entity.Get<string>("ConstructionColor")),
            Enum.TryParse(entity.Get<string>("LengthInheritanceMode"), out LengthInheritanceMode mode) ? mode : LengthInheritanceMode.Shared);
    }
}
