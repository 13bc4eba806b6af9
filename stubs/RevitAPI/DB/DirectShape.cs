// Stand-in for the CAD host's API (Autodesk.Revit.DB.DirectShape): an element of a given category
// whose shape is set from geometry objects; the stand-in keeps in the element's state its category
// ("category"), how many geometry objects its shape holds ("shapeObjects") and the bounding box of
// its solids ("bbox").
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB;

public class DirectShape : Element
{
    internal DirectShape(Document document, JsonObject data) : base(document, data) { }

    public string ApplicationId { get => Model.Str(Data, "applicationId") ?? string.Empty; set => Data["applicationId"] = value; }

    public static DirectShape CreateElement(Document document, ElementId categoryId) =>
        (DirectShape)document.Create(new JsonObject { ["class"] = "DirectShape", ["category"] = categoryId.Value });

    public void SetShape(IList<GeometryObject> shape)
    {
        Document.EnsureModifiable();
        Data["shapeObjects"] = shape.Count;
        var boxes = shape.OfType<Solid>().Select(s => s.Box).ToList();
        if (boxes.Count == 0) return;
        Data["bbox"] = Model.BoxJson(
            new XYZ(boxes.Min(b => b.Min.X), boxes.Min(b => b.Min.Y), boxes.Min(b => b.Min.Z)),
            new XYZ(boxes.Max(b => b.Max.X), boxes.Max(b => b.Max.Y), boxes.Max(b => b.Max.Z)));
    }
}
