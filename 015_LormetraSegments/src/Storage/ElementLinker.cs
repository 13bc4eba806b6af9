using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Lormetra.Segments.Storage;

/// <summary>
/// Links a rendered plate (DirectShape) to the segment it shows: the segment id is kept in an
/// entity of the plate-link schema on the element.
/// </summary>
public sealed class ElementLinker
{
    public void Link(Element element, Guid segmentId)
    {
        var entity = new Entity(SegmentStorageSchemas.PlateLink);
        entity.Set("SegmentId", segmentId.ToString());
        element.SetEntity(entity);
    }

    /// <summary>The linked segment id, or null when the element shows no segment.</summary>
    public Guid? GetSegmentId(Element element)
    {
        var entity = element.GetEntity(SegmentStorageSchemas.PlateLink);
        return entity.IsValid() && Guid.TryParse(entity.Get<string>("SegmentId"), out var id) ? id : null;
    }
}
