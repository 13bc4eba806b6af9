// Stand-in for the CAD host's API: the element kinds ModelGuard watches (grids, dimensions with
// their text overrides, import and CAD link elements, families, groups, shared parameter
// elements). Like every element, each keeps its state in its JSON object in the model file:
// "valueOverride" and "segments" [{"valueOverride"}] on a Dimension, "isLinked" on an
// ImportInstance, "isExternalFileReference" on a CADLinkType, "isInPlace" on a Family, "family" on a FamilySymbol, "guid",
// "name", "dataType" and "group" on a SharedParameterElement.
using System.Collections;
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB;

public partial class Document
{
    static Document()
    {
        Kinds["Grid"] = (d, o) => new Grid(d, o);
        Kinds["Dimension"] = (d, o) => new Dimension(d, o);
        Kinds["ImportInstance"] = (d, o) => new ImportInstance(d, o);
        Kinds["CADLinkType"] = (d, o) => new CADLinkType(d, o);
        Kinds["Family"] = (d, o) => new Family(d, o);
        Kinds["Group"] = (d, o) => new Group(d, o);
        Kinds["GroupType"] = (d, o) => new GroupType(d, o);
        Kinds["SharedParameterElement"] = (d, o) => new SharedParameterElement(d, o);
        Kinds["FamilySymbol"] = (d, o) => new FamilySymbol(d, o);
    }
}

/// <summary>
/// A grid here carries only what every Element has, unlike Revit's Grid, which also exposes its
/// Curve.
/// </summary>
public class Grid : Element
{
    internal Grid(Document document, JsonObject data) : base(document, data) { }
}

public class Dimension : Element
{
    internal Dimension(Document document, JsonObject data) : base(document, data) { }

    public string? ValueOverride
    {
        get => Model.Str(Data, "valueOverride");
        set { Document.EnsureModifiable(); Data["valueOverride"] = value; }
    }

    public int NumberOfSegments => (Data["segments"] as JsonArray)?.Count ?? 0;

    public DimensionSegmentArray Segments =>
        new(((Data["segments"] as JsonArray) ?? []).OfType<JsonObject>().Select(s => new DimensionSegment(this, s)));
}

public class DimensionSegment
{
    private readonly Dimension _owner;
    private readonly JsonObject _data;

    internal DimensionSegment(Dimension owner, JsonObject data) { _owner = owner; _data = data; }

    public string? ValueOverride
    {
        get => Model.Str(_data, "valueOverride");
        set { _owner.Document.EnsureModifiable(); _data["valueOverride"] = value; }
    }
}

public class DimensionSegmentArray : IEnumerable<DimensionSegment>
{
    private readonly List<DimensionSegment> _items;
    internal DimensionSegmentArray(IEnumerable<DimensionSegment> items) { _items = items.ToList(); }
    public int Size => _items.Count;
    public bool IsEmpty => _items.Count == 0;
    public DimensionSegment this[int index] => _items[index];
    public IEnumerator<DimensionSegment> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class ImportInstance : Element
{
    internal ImportInstance(Document document, JsonObject data) : base(document, data) { }
    public bool IsLinked => Model.Bool(Data, "isLinked");
}

public class CADLinkType : ElementType
{
    internal CADLinkType(Document document, JsonObject data) : base(document, data) { }
    public bool IsExternalFileReference() => Model.Bool(Data, "isExternalFileReference");
}

public class Family : Element
{
    internal Family(Document document, JsonObject data) : base(document, data) { }
    public bool IsInPlace => Model.Bool(Data, "isInPlace");
}

/// <summary>A family's type; "family" in the model file is the family's id.</summary>
public class FamilySymbol : ElementType
{
    internal FamilySymbol(Document document, JsonObject data) : base(document, data) { }
    public Family? Family => Document.GetElement(Model.Id(Data, "family")) as Family;
}

public partial class FamilyInstance
{
    public FamilySymbol? Symbol => Document.GetElement(GetTypeId()) as FamilySymbol;
}

public class Group : Element
{
    internal Group(Document document, JsonObject data) : base(document, data) { }
    public GroupType GroupType => (GroupType)Document.GetElement(GetTypeId())!;
}

public class GroupType : ElementType
{
    internal GroupType(Document document, JsonObject data) : base(document, data) { }
}

public class SharedParameterElement : Element
{
    internal SharedParameterElement(Document document, JsonObject data) : base(document, data) { }

    public Guid GuidValue => Guid.TryParse(Model.Str(Data, "guid"), out var g) ? g : Guid.Empty;

    public InternalDefinition GetDefinition() => new(Name, Id, new ForgeTypeId(Model.Str(Data, "dataType") ?? string.Empty),
        new ForgeTypeId(Model.Str(Data, "group") ?? string.Empty));

    public static SharedParameterElement? Lookup(Document document, Guid guid) =>
        new FilteredElementCollector(document).OfClass(typeof(SharedParameterElement)).Cast<SharedParameterElement>()
            .FirstOrDefault(e => e.GuidValue == guid);
}
