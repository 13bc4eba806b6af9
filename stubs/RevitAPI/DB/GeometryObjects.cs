// Stand-in for the CAD host's API (Autodesk.Revit.DB geometry objects): the stand-in's model
// keeps only boxes, so an element's geometry is one box-shaped solid.
using System.Collections;

namespace Autodesk.Revit.DB;

public abstract class GeometryObject { }

public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
{
    private readonly List<GeometryObject> _items;
    internal GeometryElement(List<GeometryObject> items) { _items = items; }
    public IEnumerator<GeometryObject> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class GeometryInstance : GeometryObject
{
    private readonly GeometryElement _geometry;
    internal GeometryInstance(GeometryElement geometry) { _geometry = geometry; }
    public GeometryElement GetInstanceGeometry() => _geometry;
}

public class Solid : GeometryObject
{
    internal Solid(BoundingBoxXYZ box)
    {
        Box = box;
        var empty = box.Max.X <= box.Min.X && box.Max.Y <= box.Min.Y && box.Max.Z <= box.Min.Z;
        // Faces and edges are only counted here: the arrays hold a size and no Face or Edge
        // objects, unlike Revit's FaceArray and EdgeArray, which can be iterated.
        Faces = new FaceArray(empty ? 0 : 6);
        Edges = new EdgeArray(empty ? 0 : 12);
    }

    public FaceArray Faces { get; }
    public EdgeArray Edges { get; }
    internal BoundingBoxXYZ Box { get; }
    public BoundingBoxXYZ GetBoundingBox() => Box;
}

public class FaceArray { internal FaceArray(int size) { Size = size; } public int Size { get; } }

public class EdgeArray { internal EdgeArray(int size) { Size = size; } public int Size { get; } }

public abstract class Face : GeometryObject { }

/// <summary>A flat face, by a point on it and its normal.</summary>
public class PlanarFace : Face
{
    public PlanarFace(XYZ origin, XYZ faceNormal) { Origin = origin; FaceNormal = faceNormal.Normalize(); }
    public XYZ Origin { get; }
    public XYZ FaceNormal { get; }
}

public class Edge : GeometryObject
{
    private readonly Curve _curve;
    public Edge(Curve curve) { _curve = curve; }
    public Curve AsCurve() => _curve;
}

/// <summary>
/// The triangle count is fixed at 0 in this stub, unlike Revit, where a Mesh reports its real
/// number of triangles.
/// </summary>
public class Mesh : GeometryObject { public int NumTriangles => 0; }

public class PolyLine : GeometryObject { }

public abstract class Curve : GeometryObject
{
    public abstract XYZ GetEndPoint(int index);
    public double Length => GetEndPoint(0).DistanceTo(GetEndPoint(1));
    public IList<XYZ> Tessellate() => [GetEndPoint(0), GetEndPoint(1)];
}

public class Line : Curve
{
    private readonly XYZ _start;
    private readonly XYZ _end;
    private Line(XYZ start, XYZ end) { _start = start; _end = end; }
    public static Line CreateBound(XYZ start, XYZ end) => new(start, end);
    public override XYZ GetEndPoint(int index) => index == 0 ? _start : _end;
    public XYZ Direction => (_end - _start).Normalize();
}

public class CurveLoop : IEnumerable<Curve>
{
    private readonly List<Curve> _curves = [];
    public void Append(Curve curve) => _curves.Add(curve);
    public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    internal static CurveLoop Rectangle(XYZ min, XYZ max, double z)
    {
        var p = new[] { new XYZ(min.X, min.Y, z), new XYZ(max.X, min.Y, z), new XYZ(max.X, max.Y, z), new XYZ(min.X, max.Y, z) };
        var loop = new CurveLoop();
        for (var i = 0; i < 4; i++) loop.Append(Line.CreateBound(p[i], p[(i + 1) % 4]));
        return loop;
    }
}
