using System.Collections.Concurrent;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Lormetra.Segments.Core;

namespace App.Updates;

/// <summary>
/// The display mode last applied to each view, by document, for the hub's display targets; kept for
/// the add-in's session.
/// </summary>
public sealed class ViewStateStorage
{
    private readonly ConcurrentDictionary<(string Document, long View), SegmentViewDisplayMode> _modes = new();

    public void Set(Document document, IEnumerable<View> views, SegmentViewDisplayMode mode)
    {
        var key = DocumentKey.ComputeKey(document);
        foreach (var view in views)
            _modes[(key, view.Id.Value)] = mode;
    }

    public SegmentViewDisplayMode? Find(Document document, ElementId viewId) =>
        _modes.TryGetValue((DocumentKey.ComputeKey(document), viewId.Value), out var mode) ? mode : null;
}
