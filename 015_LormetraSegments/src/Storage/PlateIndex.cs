using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Lormetra.Segments.Storage;

/// <summary>
/// Per-document map from segment id to the element id of its rendered plate, built from the plate
/// links found on the document's DirectShapes and kept current by the renderer.
/// </summary>
public sealed class PlateIndex
{
    private readonly Dictionary<Guid, ElementId> _plates = new();
    private bool _loaded;

    /// <summary>Builds the map from the document once; Invalidate makes the next call rebuild it.</summary>
    public void Ensure(Document document, ElementLinker linker)
    {
        if (_loaded) return;
        _plates.Clear();
        foreach (var shape in new FilteredElementCollector(document).OfClass(typeof(DirectShape)))
        {
            if (linker.GetSegmentId(shape) is { } segmentId) _plates[segmentId] = shape.Id;
        }
        _loaded = true;
    }

    public void Invalidate() => _loaded = false;

    public bool TryGetElementId(Guid segmentId, out ElementId elementId) => _plates.TryGetValue(segmentId, out elementId);

    public void Add(Guid segmentId, ElementId elementId) => _plates[segmentId] = elementId;

    public void Remove(Guid segmentId) => _plates.Remove(segmentId);
}
