// Stand-in for the CAD host's API: helpers that read and write the JSON state the stand-in's
// elements keep (see ModelFile.cs for the format).
using System.Globalization;
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB;

internal static class Model
{
    public static string? Str(JsonObject data, string key) => data[key] is JsonValue v ? v.ToString() : null;

    public static bool Bool(JsonObject data, string key) => data[key] is JsonValue v && v.GetValue<bool>();

    public static double Num(JsonObject data, string key) => data[key] is JsonValue v ? v.GetValue<double>() : 0;

    public static ElementId Id(JsonObject data, string key) =>
        data[key] is JsonValue v && v.TryGetValue<long>(out var id) ? new ElementId(id) : ElementId.InvalidElementId;

    public static ElementId IdOf(JsonNode? node) =>
        node is JsonValue v && v.TryGetValue<long>(out var id) ? new ElementId(id) : ElementId.InvalidElementId;

    public static IEnumerable<long> Ids(JsonObject data, string key) =>
        data[key] is JsonArray a ? a.Select(n => n!.GetValue<long>()) : [];

    public static JsonArray IdsJson(IEnumerable<long> ids) => new(ids.Distinct().Select(i => (JsonNode?)JsonValue.Create(i)).ToArray());

    public static XYZ Xyz(JsonArray a) => new(a[0]!.GetValue<double>(), a[1]!.GetValue<double>(), a[2]!.GetValue<double>());

    public static XYZ? XyzOrNull(JsonNode? n) => n is JsonArray a ? Xyz(a) : null;

    public static JsonArray XyzJson(XYZ p) => new(p.X, p.Y, p.Z);

    /// <summary>A box: {"min":[x,y,z],"max":[x,y,z]} with an optional "origin" and "basisX/Y/Z" transform.</summary>
    public static BoundingBoxXYZ? Box(JsonNode? node)
    {
        if (node is not JsonObject o || o["min"] is not JsonArray min || o["max"] is not JsonArray max) return null;
        var t = Transform.Identity;
        if (o["origin"] is JsonArray origin) t.Origin = Xyz(origin);
        if (o["basisX"] is JsonArray bx) t.BasisX = Xyz(bx);
        if (o["basisY"] is JsonArray by) t.BasisY = Xyz(by);
        if (o["basisZ"] is JsonArray bz) t.BasisZ = Xyz(bz);
        return new BoundingBoxXYZ(Xyz(min), Xyz(max)) { Transform = t };
    }

    public static JsonObject BoxJson(XYZ min, XYZ max) => new() { ["min"] = XyzJson(min), ["max"] = XyzJson(max) };

    public static JsonObject BoxJson(BoundingBoxXYZ box)
    {
        var o = BoxJson(box.Min, box.Max);
        if (!box.Transform.IsIdentity)
        {
            o["origin"] = XyzJson(box.Transform.Origin);
            o["basisX"] = XyzJson(box.Transform.BasisX);
            o["basisY"] = XyzJson(box.Transform.BasisY);
            o["basisZ"] = XyzJson(box.Transform.BasisZ);
        }
        return o;
    }

    public static T EnumOr<T>(JsonObject data, string key, T fallback) where T : struct, Enum =>
        data[key] is JsonValue v && Enum.TryParse<T>(v.ToString(), true, out var e) ? e : fallback;

    public static string Text(double value) => value.ToString(CultureInfo.InvariantCulture);
}
