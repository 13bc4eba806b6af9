// Stand-in for the CAD host's API (Autodesk.Revit.UI.Selection): the selected ids of a document
// as the host set them; a face or edge pick takes the next pick the host was given (HostSession.Picks),
// any other pick needs a user, so it is cancelled.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection;

public enum ObjectType { Nothing = 0, Element = 1, PointOnElement = 2, Edge = 3, Face = 4, LinkedElement = 5, Subelement = 6 }

public interface ISelectionFilter
{
    bool AllowElement(Element elem);
    bool AllowReference(Reference reference, XYZ position);
}

public class Selection
{
    private readonly Document _document;
    private List<ElementId> _ids = [];

    internal Selection(Document document) { _document = document; }

    public ICollection<ElementId> GetElementIds() => _ids.Where(id => _document.GetElement(id) is not null).ToList();

    public void SetElementIds(ICollection<ElementId> elementIds)
    {
        foreach (var id in elementIds)
            if (_document.GetElement(id) is null) throw new Exceptions.ArgumentException("The element " + id + " is not in the document.");
        _ids = elementIds.Distinct().ToList();
    }

    public Reference PickObject(ObjectType objectType)
    {
        // The host's next pick answers a face or edge pick of its kind; otherwise there is no user to pick.
        var picks = RevitStandIn.HostSession.Current.Picks;
        if (objectType is ObjectType.Face or ObjectType.Edge && picks.TryPeek(out var pick)
            && (objectType == ObjectType.Face ? pick.Geometry is Face : pick.Geometry is Edge)
            && _document.GetElement(pick.ElementId) is not null)
            return picks.Dequeue();
        throw new Exceptions.OperationCanceledException("No user is present to pick.");
    }

    public Reference PickObject(ObjectType objectType, string prompt) => PickObject(objectType);
    public Reference PickObject(ObjectType objectType, ISelectionFilter filter, string prompt) => PickObject(objectType);
    public IList<Reference> PickObjects(ObjectType objectType) => throw new Exceptions.OperationCanceledException("No user is present to pick.");
    public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter filter, string prompt) => PickObjects(objectType);
    public XYZ PickPoint() => throw new Exceptions.OperationCanceledException("No user is present to pick.");
    public XYZ PickPoint(string prompt) => PickPoint();
}
