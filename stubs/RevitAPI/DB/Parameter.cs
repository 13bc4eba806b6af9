// Stand-in for the CAD host's API (Autodesk.Revit.DB.Parameter): a parameter is a view onto one
// key of the element's JSON state. Built-in parameters the model keeps as fields (phases, level,
// view template...) map to those fields; every other one lives in "parameters" under its name.
// A Double is read as a length: its value text is in the document's display unit, as the host gives it.
using System.Collections;
using System.Globalization;
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB;

public class Parameter
{
    private static readonly Dictionary<BuiltInParameter, (string Field, StorageType Type)> Fields = new()
    {
        [BuiltInParameter.VIEW_PHASE] = ("phase", StorageType.ElementId),
        [BuiltInParameter.VIEW_PHASE_FILTER] = ("phaseFilter", StorageType.ElementId),
        [BuiltInParameter.PHASE_CREATED] = ("phaseCreated", StorageType.ElementId),
        [BuiltInParameter.PHASE_DEMOLISHED] = ("phaseDemolished", StorageType.ElementId),
        [BuiltInParameter.OPTION_SET_ID] = ("optionSet", StorageType.ElementId),
        [BuiltInParameter.VIEW_TEMPLATE] = ("template", StorageType.ElementId),
        [BuiltInParameter.LEVEL_PARAM] = ("level", StorageType.ElementId),
        [BuiltInParameter.FAMILY_LEVEL_PARAM] = ("level", StorageType.ElementId),
        [BuiltInParameter.WALL_BASE_CONSTRAINT] = ("level", StorageType.ElementId),
        [BuiltInParameter.VIEW_NAME] = ("name", StorageType.String),
        [BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE] = ("annotationCropActive", StorageType.Integer),
        [BuiltInParameter.VIEWER_CROP_REGION] = ("cropBoxActive", StorageType.Integer),
        [BuiltInParameter.VIEWER_MODEL_CLIP_BOX_ACTIVE] = ("sectionBoxActive", StorageType.Integer),
        [BuiltInParameter.ELEM_PARTITION_PARAM] = ("workset", StorageType.Integer),
        [BuiltInParameter.LEVEL_ELEV] = ("elevation", StorageType.Double),
    };

    private static readonly Dictionary<string, BuiltInParameter> DisplayNames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Comments"] = BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS,
        ["Mark"] = BuiltInParameter.ALL_MODEL_MARK,
        ["Phase Created"] = BuiltInParameter.PHASE_CREATED,
        ["Phase Demolished"] = BuiltInParameter.PHASE_DEMOLISHED,
        ["Phase"] = BuiltInParameter.VIEW_PHASE,
        ["Phase Filter"] = BuiltInParameter.VIEW_PHASE_FILTER,
        ["View Name"] = BuiltInParameter.VIEW_NAME,
        ["Level"] = BuiltInParameter.LEVEL_PARAM,
        ["Elevation"] = BuiltInParameter.LEVEL_ELEV,
        ["Structural"] = BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT,
        ["Sill Height"] = BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM,
        ["Head Height"] = BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM,
    };

    private readonly JsonObject _owner;
    private readonly string _key;
    private readonly StorageType? _fieldType;

    private Parameter(Element element, JsonObject owner, string key, string name, BuiltInParameter builtIn, StorageType? fieldType)
    {
        Element = element;
        _owner = owner;
        _key = key;
        _fieldType = fieldType;
        Definition = new Definition(name, builtIn);
        Id = builtIn != BuiltInParameter.INVALID ? new ElementId(builtIn) : new ElementId(-900000L - (name.GetHashCode() & 0xFFFF));
    }

    public Element Element { get; }
    public Definition Definition { get; }
    public ElementId Id { get; }
    /// <summary>
    /// Every parameter reports writable, and Store accepts any value, whereas Revit's IsReadOnly is
    /// true for computed or locked parameters, such as many built-in ones, and Set fails for them.
    /// </summary>
    public bool IsReadOnly => false;
    /// <summary>
    /// A slot made by Shared under a GUID key still reports false here, unlike Revit, where a
    /// shared parameter's IsShared is true.
    /// </summary>
    public bool IsShared => false;
    public bool HasValue => Raw is not null;

    private JsonNode? Raw
    {
        get
        {
            var node = _owner[_key];
            return node is JsonObject o && o.ContainsKey("value") ? o["value"] : node;
        }
    }

    public StorageType StorageType
    {
        get
        {
            if (_fieldType is { } t) return t;
            if (_owner[_key] is JsonObject o)
                return o["id"] is not null ? StorageType.ElementId : Model.EnumOr(o, "type", StorageType.String);
            if (_owner[_key] is JsonValue v)
            {
                if (v.TryGetValue<string>(out _)) return StorageType.String;
                if (v.TryGetValue<bool>(out _)) return StorageType.Integer;
                return v.ToJsonString().Contains('.') ? StorageType.Double : StorageType.Integer;
            }
            return StorageType.String;
        }
    }

    public string? AsString() => Raw is JsonValue v && StorageType == StorageType.String ? v.ToString() : null;

    public int AsInteger() => Raw is JsonValue v ? (v.TryGetValue<bool>(out var b) ? (b ? 1 : 0) : v.TryGetValue<int>(out var i) ? i : (int)v.GetValue<double>()) : 0;

    public double AsDouble() => Raw is JsonValue v && v.TryGetValue<double>(out var d) ? d : 0;

    public ElementId AsElementId() =>
        _owner[_key] is JsonObject o ? Model.IdOf(o["id"]) : Model.IdOf(_owner[_key]);

    public string AsValueString() => StorageType switch
    {
        StorageType.Double => UnitFormatUtils.Format(Element.Document.GetUnits(), SpecTypeId.Length, AsDouble(), false),
        StorageType.Integer => AsInteger().ToString(CultureInfo.InvariantCulture),
        StorageType.ElementId => Element.Document.GetElement(AsElementId())?.Name ?? AsElementId().ToString(),
        _ => AsString() ?? string.Empty,
    };

    public bool Set(string value) => Store(JsonValue.Create(value));
    public bool Set(int value) => Store(JsonValue.Create(value));
    public bool Set(double value) => Store(JsonValue.Create(value));

    public bool Set(ElementId value) =>
        Store(_fieldType is null ? new JsonObject { ["id"] = value.Value } : JsonValue.Create(value.Value));

    /// <summary>
    /// The node is written whatever its type, so for a key outside Fields the storage type read
    /// back follows the last value set. Set(2) on a text parameter makes StorageType Integer, and
    /// Set(3.0) is written as 3, which also reads back as Integer. Revit instead keeps a
    /// parameter's storage type fixed by its definition.
    /// </summary>
    private bool Store(JsonNode? value)
    {
        Element.Document.EnsureModifiable();
        _owner[_key] = value;
        return true;
    }

    internal static Parameter? Find(Element element, BuiltInParameter bip)
    {
        if (Fields.TryGetValue(bip, out var f))
            return new Parameter(element, element.Data, f.Field, bip.ToString(), bip, f.Type);
        if (bip == BuiltInParameter.ELEM_CATEGORY_PARAM)
            return element.Category is { } c ? Detached(element, bip.ToString(), bip, c.Id) : null;
        var bag = element.Data["parameters"] as JsonObject;
        if (bag is null || !bag.ContainsKey(bip.ToString()))
        {
            var display = DisplayNames.FirstOrDefault(p => p.Value == bip).Key;
            return display is not null && bag?.ContainsKey(display) == true
                ? new Parameter(element, bag, display, display, bip, null)
                : null;
        }
        return new Parameter(element, bag, bip.ToString(), bip.ToString(), bip, null);
    }

    /// <summary>A shared parameter's value slot under "parameters" (the key is the parameter's GUID text).</summary>
    internal static Parameter Shared(Element element, string key)
    {
        if (element.Data["parameters"] is not JsonObject bag) element.Data["parameters"] = bag = new JsonObject();
        return new Parameter(element, bag, key, key, BuiltInParameter.INVALID, null);
    }

    internal static Parameter? Find(Element element, string name)
    {
        if (element.Data["parameters"] is JsonObject bag && bag.ContainsKey(name))
            return new Parameter(element, bag, name, name,
                Enum.TryParse<BuiltInParameter>(name, out var b) ? b : DisplayNames.GetValueOrDefault(name, BuiltInParameter.INVALID), null);
        return DisplayNames.TryGetValue(name, out var bip) ? Find(element, bip) : null;
    }

    internal static IEnumerable<Parameter> All(Element element)
    {
        if (element.Data["parameters"] is JsonObject bag)
            foreach (var key in bag.Select(p => p.Key).ToList())
                yield return Find(element, key)!;
        foreach (var (bip, f) in Fields)
            if (element.Data.ContainsKey(f.Field))
                yield return new Parameter(element, element.Data, f.Field, bip.ToString(), bip, f.Type);
    }

    private static Parameter Detached(Element element, string name, BuiltInParameter bip, ElementId value) =>
        new(element, new JsonObject { ["v"] = value.Value }, "v", name, bip, StorageType.ElementId);
}

public partial class Definition
{
    internal Definition(string name, BuiltInParameter builtIn) { Name = name; BuiltInParameter = builtIn; }
    public string Name { get; }
    internal BuiltInParameter BuiltInParameter { get; }
}

public class ParameterSet : IEnumerable<Parameter>
{
    private readonly List<Parameter> _items;
    internal ParameterSet(IEnumerable<Parameter> items) { _items = items.ToList(); }
    public int Size => _items.Count;
    public bool IsEmpty => _items.Count == 0;
    public IEnumerator<Parameter> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
