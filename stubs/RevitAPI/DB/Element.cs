// Stand-in for the CAD host's API (Autodesk.Revit.DB.Element and its kinds). Each element keeps
// its whole state in one JSON object (the element's entry in the model file), so a transaction's
// snapshot is a deep copy and saving writes the objects back.
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB;

public partial class Element : IDisposable
{
    internal JsonObject Data;

    internal Element(Document document, JsonObject data)
    {
        Document = document;
        Data = data;
        Id = new ElementId(data["id"]!.GetValue<long>());
    }

    public Document Document { get; }
    public ElementId Id { get; }
    public bool IsValidObject => Document.Holds(this);
    public string UniqueId => Model.Str(Data, "uniqueId") ?? $"stand-in-{Id.Value:x8}";

    public virtual string Name
    {
        get => Model.Str(Data, "name") ?? string.Empty;
        set { Document.EnsureModifiable(); Data["name"] = value; }
    }

    public Category? Category => Document.Settings.Categories.FromData(Data["category"]);

    public ElementId LevelId => Model.Id(Data, "level");

    public ElementId GetTypeId() => Model.Id(Data, "type");

    public ElementId ChangeTypeId(ElementId typeId)
    {
        Document.EnsureModifiable();
        Data["type"] = typeId.Value;
        return Id;
    }

    public bool ViewSpecific => Data["ownerView"] is not null;

    public ElementId OwnerViewId => Model.Id(Data, "ownerView");

    public WorksetId WorksetId => Data["workset"] is { } w ? new WorksetId(w.GetValue<int>()) : WorksetId.InvalidWorksetId;

    public DesignOption? DesignOption => Document.GetElement(Model.Id(Data, "designOption")) as DesignOption;

    public ElementId CreatedPhaseId
    {
        get => Model.Id(Data, "phaseCreated");
        set { Document.EnsureModifiable(); Data["phaseCreated"] = value.Value; }
    }

    public ElementId DemolishedPhaseId
    {
        get => Model.Id(Data, "phaseDemolished");
        set { Document.EnsureModifiable(); Data["phaseDemolished"] = value.Value; }
    }

    public bool Pinned
    {
        get => Model.Bool(Data, "pinned");
        set { Document.EnsureModifiable(); Data["pinned"] = value; }
    }

    /// <summary>Location from "location": {"point":[x,y,z]} or {"curve":[[x,y,z],[x,y,z]]}.</summary>
    public Location? Location
    {
        get
        {
            if (Data["location"] is not JsonObject loc) return null;
            if (loc["point"] is JsonArray p) return new LocationPoint(this, Model.Xyz(p));
            // A curve location is always rebuilt as a straight line between its two listed points,
            // where the host also keeps arcs and other curves.
            if (loc["curve"] is JsonArray c) return new LocationCurve(this, Line.CreateBound(Model.Xyz(c[0]!.AsArray()), Model.Xyz(c[1]!.AsArray())));
            return null;
        }
    }

    /// <summary>Box from "bbox": {"min":[..],"max":[..]}; a view argument gives the same model box.</summary>
    public BoundingBoxXYZ? get_BoundingBox(View? view) => Model.Box(Data["bbox"]);

    /// <summary>The face or edge a pick of this element refers to.</summary>
    public GeometryObject? GetGeometryObjectFromReference(Reference reference) =>
        reference.ElementId == Id ? reference.Geometry : null;

    public GeometryElement? get_Geometry(Options options)
    {
        if (Data["bbox"] is null) return null;
        var level = options.View?.DetailLevel ?? options.DetailLevel;
        // "geometryLevels" lists the detail levels at which the element draws; absent means all.
        if (Data["geometryLevels"] is JsonArray levels && level != ViewDetailLevel.Undefined
            && !levels.Any(l => string.Equals(l?.GetValue<string>(), level.ToString(), StringComparison.OrdinalIgnoreCase)))
            return new GeometryElement([]);
        // Any element that draws gives one solid filling its bounding box here, not the host's
        // real faces and edges.
        return new GeometryElement([new Solid(get_BoundingBox(null)!)]);
    }

    public Parameter? get_Parameter(BuiltInParameter parameterId) => Parameter.Find(this, parameterId);

    public Parameter? LookupParameter(string name) => Parameter.Find(this, name);

    /// <summary>
    /// At most one parameter comes back here, while the host returns every parameter that shares
    /// the name.
    /// </summary>
    public IList<Parameter> GetParameters(string name) => LookupParameter(name) is { } p ? [p] : [];

    public ParameterSet Parameters => new(Parameter.All(this));

    public bool IsHidden(View view) => view.HiddenIds().Contains(Id.Value);

    public bool CanBeHidden(View view) => Category is not null && !ViewSpecific || OwnerViewId == view.Id;

    public bool HasPhases() => Data["phaseCreated"] is not null;

    /// <summary>
    /// Status of the element in a phase, from the sequence numbers of its created and demolished
    /// phases and of the phase asked for.
    /// </summary>
    public ElementOnPhaseStatus GetPhaseStatus(ElementId phaseId)
    {
        if (!HasPhases() || Document.GetElement(phaseId) is not Phase phase) return ElementOnPhaseStatus.None;
        var created = (Document.GetElement(CreatedPhaseId) as Phase)?.SequenceNumber ?? 0;
        var demolished = (Document.GetElement(DemolishedPhaseId) as Phase)?.SequenceNumber;
        var at = phase.SequenceNumber;
        if (at < created) return ElementOnPhaseStatus.Future;
        if (demolished is { } d && d < at) return ElementOnPhaseStatus.Past;
        if (demolished is { } d2 && d2 == at) return ElementOnPhaseStatus.Demolished;
        if (at == created) return ElementOnPhaseStatus.New;
        return ElementOnPhaseStatus.Existing;
    }

    /// <summary>
    /// Only elements whose "host" is this element count as dependents here; the host also reports
    /// other kinds of dependents.
    /// </summary>
    public IList<ElementId> GetDependentElements(ElementFilter? filter) =>
        Document.AllElements().Where(e => e.Data["host"]?.GetValue<long>() == Id.Value && (filter?.PassesFilter(e) ?? true))
            .Select(e => e.Id).ToList();

    public override bool Equals(object? obj) => obj is Element other && ReferenceEquals(other.Document, Document) && other.Id == Id;
    public override int GetHashCode() => Id.GetHashCode();
    /// <summary>
    /// Dispose does nothing here, so the element stays usable; the host releases the wrapper's
    /// native object.
    /// </summary>
    public void Dispose() { }
}

public class ElementType : Element
{
    internal ElementType(Document document, JsonObject data) : base(document, data) { }
    public string FamilyName => Model.Str(Data, "familyName") ?? string.Empty;
}

public class Wall : Element
{
    internal Wall(Document document, JsonObject data) : base(document, data) { }

    /// <summary>A straight wall on the level, 10 ft high and 1 ft thick, boxed around its line.</summary>
    public static Wall Create(Document document, Curve curve, ElementId levelId, bool structural)
    {
        var a = curve.GetEndPoint(0);
        var b = curve.GetEndPoint(1);
        var z = (document.GetElement(levelId) as Level)?.ProjectElevation ?? 0;
        return (Wall)document.Create(new JsonObject
        {
            ["class"] = "Wall", ["category"] = "OST_Walls", ["name"] = "Basic Wall", ["level"] = levelId.Value,
            ["location"] = new JsonObject { ["curve"] = new JsonArray(Model.XyzJson(a), Model.XyzJson(b)) },
            ["bbox"] = Model.BoxJson(new XYZ(Math.Min(a.X, b.X) - 0.5, Math.Min(a.Y, b.Y) - 0.5, z),
                new XYZ(Math.Max(a.X, b.X) + 0.5, Math.Max(a.Y, b.Y) + 0.5, z + 10)),
            ["parameters"] = new JsonObject { ["WALL_STRUCTURAL_SIGNIFICANT"] = structural ? 1 : 0 },
        });
    }

    public Structure.StructuralWallUsage StructuralUsage =>
        Enum.TryParse<Structure.StructuralWallUsage>(Model.Str(Data, "structuralUsage"), out var u) ? u : Structure.StructuralWallUsage.NonBearing;
}

public partial class FamilyInstance : Element
{
    internal FamilyInstance(Document document, JsonObject data) : base(document, data) { }
    public Element? Host => Document.GetElement(Model.Id(Data, "host"));
}

public class Level : Element
{
    internal Level(Document document, JsonObject data) : base(document, data) { }

    public static Level Create(Document document, double elevation) =>
        (Level)document.Create(new JsonObject { ["class"] = "Level", ["category"] = "OST_Levels", ["name"] = "Level " + Model.Text(elevation), ["elevation"] = elevation });

    public double Elevation
    {
        get => Model.Num(Data, "elevation");
        set { Document.EnsureModifiable(); Data["elevation"] = value; }
    }

    /// <summary>
    /// ProjectElevation equals Elevation here; in the host, Elevation is measured from the level's
    /// elevation base, which can differ from the project origin.
    /// </summary>
    public double ProjectElevation => Elevation;
}

public class Phase : Element
{
    internal Phase(Document document, JsonObject data) : base(document, data) { }

    /// <summary>Order of the phase; "sequence" in the model file, else the order of the ids.</summary>
    internal int SequenceNumber => Data["sequence"] is { } s ? s.GetValue<int>() : (int)Id.Value;
}

public class PhaseFilter : Element
{
    internal PhaseFilter(Document document, JsonObject data) : base(document, data) { }

    /// <summary>From "presentations": {"New":"ShowByCategory","Existing":"DontShow",...}; unset shows by category.</summary>
    public PhaseStatusPresentation GetPhaseStatusPresentation(ElementOnPhaseStatus status) =>
        Data["presentations"]?[status.ToString()] is { } v && Enum.TryParse<PhaseStatusPresentation>(v.GetValue<string>(), out var p)
            ? p : PhaseStatusPresentation.ShowByCategory;
}

public class DesignOption : Element
{
    internal DesignOption(Document document, JsonObject data) : base(document, data) { }
    public bool IsPrimary => Model.Bool(Data, "primary");
}

public class RevitLinkType : ElementType
{
    internal RevitLinkType(Document document, JsonObject data) : base(document, data) { }
}

public class RevitLinkInstance : Element
{
    internal RevitLinkInstance(Document document, JsonObject data) : base(document, data) { }
    /// <summary>
    /// The link document is always null here, as if every link were unloaded; the host returns the
    /// linked model when it is loaded.
    /// </summary>
    public Document? GetLinkDocument() => null;
}

public enum LeaderEndCondition { Attached = 0, Free = 1 }

/// <summary>A tag: "head" point, "tagged" element ids, optional "leader" with "elbow"/"end" points and "free".</summary>
public class IndependentTag : Element
{
    internal IndependentTag(Document document, JsonObject data) : base(document, data) { }
    public XYZ TagHeadPosition => Model.XyzOrNull(Data["head"]) ?? (Location as LocationPoint)?.Point ?? XYZ.Zero;
    public bool HasLeader => Data["leader"] is JsonObject;
    public LeaderEndCondition LeaderEndCondition => Model.Bool(Data["leader"] as JsonObject ?? [], "free") ? LeaderEndCondition.Free : LeaderEndCondition.Attached;
    public IList<Reference> GetTaggedReferences() =>
        Model.Ids(Data, "tagged").Select(i => Document.GetElement(new ElementId(i))).OfType<Element>().Select(e => new Reference(e)).ToList();
    /// <summary>
    /// The reference is ignored: here one leader serves all tagged references, where the host keeps
    /// a leader for each.
    /// </summary>
    public bool HasLeaderElbow(Reference reference) => Data["leader"]?["elbow"] is JsonArray;
    public XYZ GetLeaderElbow(Reference reference) => Model.XyzOrNull(Data["leader"]?["elbow"]) ?? throw new Exceptions.InvalidOperationException("The leader has no elbow.");
    public XYZ GetLeaderEnd(Reference reference) => Model.XyzOrNull(Data["leader"]?["end"]) ?? throw new Exceptions.InvalidOperationException("The leader end is attached.");
}

public class SpatialElementTag : Element
{
    internal SpatialElementTag(Document document, JsonObject data) : base(document, data) { }
    public XYZ TagHeadPosition => Model.XyzOrNull(Data["head"]) ?? (Location as LocationPoint)?.Point ?? XYZ.Zero;
}

/// <summary>Text: "text", "coord" (insertion point), "width"/"height" (paper feet), "baseDirection"/"upDirection".</summary>
public class TextElement : Element
{
    internal TextElement(Document document, JsonObject data) : base(document, data) { }
    public string Text => Model.Str(Data, "text") ?? string.Empty;
    public XYZ Coord => Model.XyzOrNull(Data["coord"]) ?? (Location as LocationPoint)?.Point ?? XYZ.Zero;
    public double Width => Data["width"] is { } w ? w.GetValue<double>() : 0.1;
    public double Height => Data["height"] is { } h ? h.GetValue<double>() : 0.02;
    public XYZ BaseDirection => Model.XyzOrNull(Data["baseDirection"]) ?? XYZ.BasisX;
    public XYZ UpDirection => Model.XyzOrNull(Data["upDirection"]) ?? XYZ.BasisY;
}

public class TextNote : TextElement
{
    internal TextNote(Document document, JsonObject data) : base(document, data) { }
}

public class SelectionFilterElement : Element
{
    internal SelectionFilterElement(Document document, JsonObject data) : base(document, data) { }
    public ICollection<ElementId> GetElementIds() => Model.Ids(Data, "elements").Select(i => new ElementId(i)).ToList();
}

public class DataStorage : Element
{
    internal DataStorage(Document document, JsonObject data) : base(document, data) { }

    public static DataStorage Create(Document document) => (DataStorage)document.Create(new JsonObject { ["class"] = "DataStorage" });
}

public abstract class Location
{
    protected Location(Element owner) { Owner = owner; }
    internal Element Owner { get; }

    public bool Move(XYZ translation)
    {
        Owner.Document.EnsureModifiable();
        var box = Owner.get_BoundingBox(null);
        if (box is not null) Owner.Data["bbox"] = Model.BoxJson(box.Min + translation, box.Max + translation);
        Owner.Data["location"] = Moved(translation);
        return true;
    }

    private protected abstract JsonObject Moved(XYZ translation);
}

public class LocationPoint : Location
{
    internal LocationPoint(Element owner, XYZ point) : base(owner) { Point = point; }
    public XYZ Point { get; }
    /// <summary>
    /// Rotation is always 0 here, whereas the host reports the element's rotation about its point.
    /// </summary>
    public double Rotation => 0;
    private protected override JsonObject Moved(XYZ t) => new() { ["point"] = Model.XyzJson(Point + t) };
}

public class LocationCurve : Location
{
    internal LocationCurve(Element owner, Curve curve) : base(owner) { Curve = curve; }
    public Curve Curve { get; }
    private protected override JsonObject Moved(XYZ t) =>
        new() { ["curve"] = new JsonArray(Model.XyzJson(Curve.GetEndPoint(0) + t), Model.XyzJson(Curve.GetEndPoint(1) + t)) };
}

public class Options
{
    public View? View { get; set; }
    public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Undefined;
    /// <summary>
    /// get_Geometry here reads only View and DetailLevel, so ComputeReferences and
    /// IncludeNonVisibleObjects change nothing.
    /// </summary>
    public bool ComputeReferences { get; set; }
    public bool IncludeNonVisibleObjects { get; set; }
}
