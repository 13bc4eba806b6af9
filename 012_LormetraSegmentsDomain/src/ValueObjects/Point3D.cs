using System;
using System.Diagnostics.CodeAnalysis;

namespace Lormetra.Segments.Domain.ValueObjects;

/// <summary>
/// Position in the 3D space of the model (<b>feet</b>, Revit internal length unit)
/// — start point of a segment or an offset of the
/// chained arrangement. Immutable. A <c>record struct</c> so value equality is
/// generated — allocation-free and hashable.
/// </summary>
[SuppressMessage("Major Bug", "S3218:Inner class members should not shadow outer class \"static\" or type members", Justification = "<Pending>")]
[SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Pending>")]
public readonly record struct Point3D(double X, double Y, double Z)
{
    /// <summary>Returns a new point translated by <paramref name="vector"/>.</summary>
    public Point3D Translate(Vector3D vector) => new(X + vector.X, Y + vector.Y, Z + vector.Z);

    /// <summary>The vector from this point to <paramref name="other"/>.</summary>
    public Vector3D VectorTo(Point3D other) => new(other.X - X, other.Y - Y, other.Z - Z);

    /// <summary>Euclidean distance to <paramref name="other"/> in feet.</summary>
    public double DistanceTo(Point3D other)
    {
        // The components are subtracted in the order this minus other. Because each difference is
        // squared, the order does not affect the result.
        double dx = X - other.X;
        double dy = Y - other.Y;
        double dz = Z - other.Z;
        // Straight-line distance in feet. For example, from (0,0,0) to (3,4,0) gives √(9+16) = 5.
        return Math.Sqrt((dx * dx) + (dy * dy) + (dz * dz));
    }
}
