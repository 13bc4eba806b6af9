using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;
using static Lormetra.Segments.Storage.SegmentStorageSchemas;

namespace Lormetra.Segments.Storage;

/// <summary>
/// Placed segments kept in the document: one DataStorage element per segment, holding one entity
/// of the segment schema. Writes need the caller's open transaction.
/// </summary>
public sealed class ExtensibleStorageSegmentRepository : ISegmentRepository
{
    private readonly Document _document;

    public ExtensibleStorageSegmentRepository(Document document)
    {
        _document = document ?? throw new ArgumentNullException(nameof(document));
    }

    public void Save(Segment segment)
    {
        if (segment == null) throw new ArgumentNullException(nameof(segment));
        var storage = FindStorage(segment.Id) ?? DataStorage.Create(_document);
        var entity = new Autodesk.Revit.DB.ExtensibleStorage.Entity(SegmentStorageSchemas.Segment);
        entity.Set("Id", segment.Id.ToString());
        entity.Set("DefinitionId", segment.DefinitionId.ToString());
        entity.Set("StartPoint", Text(segment.StartPoint.X, segment.StartPoint.Y, segment.StartPoint.Z));
        entity.Set("Direction", Text(segment.Direction.X, segment.Direction.Y, segment.Direction.Z));
        entity.Set("Normal", Text(segment.Normal.X, segment.Normal.Y, segment.Normal.Z));
        entity.Set("Length", Text(segment.Length));
        entity.Set("IsWidthMirrored", segment.IsWidthMirrored.ToString());
        entity.Set("Overlap", Text(segment.Overlap));
        entity.Set("SideOffset", Text(segment.SideOffset));
        entity.Set("CreatedAtUtc", SegmentCreatedAtUtcStorage.ToStoredString(segment.CreatedAtUtc));
        entity.Set("RalCode", segment.RalCode ?? string.Empty);
        entity.Set("ConstructionColor", Text(segment.ConstructionColor));
        entity.Set("ImagePath", segment.ImagePath ?? string.Empty);
        storage.SetEntity(entity);
    }

    public IReadOnlyList<Segment> GetAll() => Storages().Select(s => Read(s.Entity)).ToList();

    public Segment FindById(Guid id) => FindStorage(id) is { } storage ? Read(storage.GetEntity(SegmentStorageSchemas.Segment)) : null;

    public void Delete(Guid id)
    {
        if (FindStorage(id) is { } storage) _document.Delete(storage.Id);
    }

    private DataStorage FindStorage(Guid id) =>
        Storages().Where(s => s.Entity.Get<string>("Id") == id.ToString()).Select(s => s.Storage).FirstOrDefault();

    private IEnumerable<(DataStorage Storage, Autodesk.Revit.DB.ExtensibleStorage.Entity Entity)> Storages() =>
        new FilteredElementCollector(_document).OfClass(typeof(DataStorage)).Cast<DataStorage>()
            .Select(s => (s, s.GetEntity(SegmentStorageSchemas.Segment))).Where(p => p.Item2.IsValid());

    private static Segment Read(Autodesk.Revit.DB.ExtensibleStorage.Entity entity)
    {
        var start = Numbers(entity.Get<string>("StartPoint"));
        var direction = Numbers(entity.Get<string>("Direction"));
        var normal = Numbers(entity.Get<string>("Normal"));
        return new Segment(
            Guid.Parse(entity.Get<string>("Id")),
            Guid.Parse(entity.Get<string>("DefinitionId")),
            new Point3D(start[0], start[1], start[2]),
            new Vector3D(direction[0], direction[1], direction[2]),
            new Vector3D(normal[0], normal[1], normal[2]),
            Number(entity.Get<string>("Length")),
            bool.TryParse(entity.Get<string>("IsWidthMirrored"), out var mirrored) && mirrored,
            Number(entity.Get<string>("Overlap")),
            SegmentCreatedAtUtcStorage.FromStoredString(entity.Get<string>("CreatedAtUtc")),
            NullIfEmpty(entity.Get<string>("RalCode")),
            Color(entity.Get<string>("ConstructionColor")),
            Number(entity.Get<string>("SideOffset")),
            NullIfEmpty(entity.Get<string>("ImagePath")));
    }
}
