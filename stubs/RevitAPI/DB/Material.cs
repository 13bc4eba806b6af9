// Stand-in for the CAD host's API (Autodesk.Revit.DB.Material): a named element with a colour and a
// transparency, kept in its JSON state ("color": [r,g,b], "transparency").
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB;

public class Material : Element
{
    internal Material(Document document, JsonObject data) : base(document, data) { }

    public static ElementId Create(Document document, string name) =>
        document.Create(new JsonObject { ["class"] = "Material", ["name"] = name }).Id;

    public Color Color
    {
        get => Data["color"] is JsonArray c ? new Color(c[0]!.GetValue<byte>(), c[1]!.GetValue<byte>(), c[2]!.GetValue<byte>()) : Color.InvalidColorValue;
        set { Document.EnsureModifiable(); Data["color"] = new JsonArray(value.Red, value.Green, value.Blue); }
    }

    public int Transparency
    {
        get => (int)Model.Num(Data, "transparency");
        set { Document.EnsureModifiable(); Data["transparency"] = value; }
    }

    public bool UseRenderAppearanceForShading
    {
        get => Model.Bool(Data, "useRenderAppearanceForShading");
        set { Document.EnsureModifiable(); Data["useRenderAppearanceForShading"] = value; }
    }
}
