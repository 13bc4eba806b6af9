// Stand-in for the CAD host's API (Autodesk.Revit.DB geometry): plain value types for points,
// transforms and boxes, in feet like the host.
namespace Autodesk.Revit.DB;

public class XYZ
{
    public XYZ() { }
    public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    public static XYZ Zero { get; } = new(0, 0, 0);
    public static XYZ BasisX { get; } = new(1, 0, 0);
    public static XYZ BasisY { get; } = new(0, 1, 0);
    public static XYZ BasisZ { get; } = new(0, 0, 1);
    public double this[int index] => index switch { 0 => X, 1 => Y, 2 => Z, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
    public XYZ Add(XYZ o) => new(X + o.X, Y + o.Y, Z + o.Z);
    public XYZ Subtract(XYZ o) => new(X - o.X, Y - o.Y, Z - o.Z);
    public XYZ Multiply(double f) => new(X * f, Y * f, Z * f);
    public XYZ Divide(double f) => new(X / f, Y / f, Z / f);
    public XYZ Negate() => new(-X, -Y, -Z);
    public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
    public XYZ CrossProduct(XYZ o) => new(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
    public double GetLength() => Math.Sqrt(DotProduct(this));
    public XYZ Normalize() { var l = GetLength(); return l == 0 ? this : Divide(l); }
    public double DistanceTo(XYZ o) => Subtract(o).GetLength();
    public bool IsAlmostEqualTo(XYZ o) => DistanceTo(o) < 1e-9;
    public bool IsAlmostEqualTo(XYZ o, double tolerance) => DistanceTo(o) < tolerance;
    public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);
    public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);
    public static XYZ operator -(XYZ a) => a.Negate();
    public static XYZ operator *(XYZ a, double f) => a.Multiply(f);
    public static XYZ operator *(double f, XYZ a) => a.Multiply(f);
    public static XYZ operator /(XYZ a, double f) => a.Divide(f);
    public override string ToString() => $"({X:0.######}, {Y:0.######}, {Z:0.######})";
}

/// <summary>Rigid transform: Origin plus three basis vectors.</summary>
public class Transform
{
    public Transform(Transform source)
    {
        Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ;
    }

    private Transform() { }

    public static Transform Identity => new();
    public static Transform CreateTranslation(XYZ vector) => new() { Origin = vector };
    public XYZ Origin { get; set; } = XYZ.Zero;
    public XYZ BasisX { get; set; } = XYZ.BasisX;
    public XYZ BasisY { get; set; } = XYZ.BasisY;
    public XYZ BasisZ { get; set; } = XYZ.BasisZ;
    public bool IsIdentity => Origin.IsAlmostEqualTo(XYZ.Zero) && BasisX.IsAlmostEqualTo(XYZ.BasisX)
                              && BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);
    public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
    public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;

    /// <summary>The inverse of a rigid transform: transposed basis, rotated negative origin.</summary>
    public Transform Inverse
    {
        get
        {
            // Transposing the basis inverts only an orthonormal basis, so a scaled or skewed basis
            // does not come back to identity when multiplied by this result; Revit's
            // Transform.Inverse inverts any invertible transform, scaled ones included.
            var t = new Transform
            {
                BasisX = new XYZ(BasisX.X, BasisY.X, BasisZ.X),
                BasisY = new XYZ(BasisX.Y, BasisY.Y, BasisZ.Y),
                BasisZ = new XYZ(BasisX.Z, BasisY.Z, BasisZ.Z),
            };
            t.Origin = -t.OfVector(Origin);
            return t;
        }
    }

    public Transform Multiply(Transform right) => new()
    {
        Origin = OfPoint(right.Origin), BasisX = OfVector(right.BasisX),
        BasisY = OfVector(right.BasisY), BasisZ = OfVector(right.BasisZ),
    };

    public static Transform operator *(Transform left, Transform right) => left.Multiply(right);
}

public class BoundingBoxXYZ
{
    public BoundingBoxXYZ() { }
    internal BoundingBoxXYZ(XYZ min, XYZ max) { Min = min; Max = max; }
    public XYZ Min { get; set; } = XYZ.Zero;
    public XYZ Max { get; set; } = XYZ.Zero;
    public Transform Transform { get; set; } = Transform.Identity;
    public bool Enabled { get; set; } = true;
}

public class BoundingBoxUV
{
    public BoundingBoxUV(double minU, double minV, double maxU, double maxV) { Min = new UV(minU, minV); Max = new UV(maxU, maxV); }
    public UV Min { get; }
    public UV Max { get; }
}

public class UV
{
    public UV(double u, double v) { U = u; V = v; }
    public double U { get; }
    public double V { get; }
}

public class Outline
{
    public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
    public XYZ MinimumPoint { get; set; }
    public XYZ MaximumPoint { get; set; }
}

public class Reference
{
    public Reference(Element element) { ElementId = element.Id; }

    /// <summary>A face or edge of the element, picked at a point (the host's pick; see HostSession.Picks).</summary>
    public Reference(Element element, GeometryObject geometry, XYZ globalPoint) : this(element)
    {
        Geometry = geometry;
        GlobalPoint = globalPoint;
    }

    public ElementId ElementId { get; }
    public XYZ? GlobalPoint { get; }
    internal GeometryObject? Geometry { get; }
}
