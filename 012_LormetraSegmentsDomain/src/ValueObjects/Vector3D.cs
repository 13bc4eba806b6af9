using System;
using Annotations;

namespace Lormetra.Segments.Domain.ValueObjects;

/// <summary>
/// Represents a 3D vector with mathematical operations.
/// </summary>
[ValueObject]
public readonly record struct Vector3D(double X, double Y, double Z)
{
    /// <summary>
    /// This is an absolute threshold on Length, shared by IsZeroLength and Normalize.
    /// </summary>
    private const double Tolerance = 1e-9;

    /// <summary>
    /// Gets the length (magnitude) of this vector.
    /// </summary>
    public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

    /// <summary>
    /// Returns true if this vector has zero length (within tolerance).
    /// </summary>
    public bool IsZeroLength => Length < Tolerance;

    /// <summary>
    /// Scales this vector by a factor.
    /// </summary>
    public Vector3D Scale(double factor) => new(X * factor, Y * factor, Z * factor);

    /// <summary>
    /// Normalizes this vector to unit length.
    /// </summary>
    public Vector3D Normalize()
    {
        // Vectors shorter than Tolerance are rejected rather than scaled, since 1/Length would
        // blow up or amplify rounding noise.
        if (IsZeroLength)
            throw new InvalidOperationException("Cannot normalize a zero-length vector.");

        // Dividing by Length cannot hit zero here because the check above rejects lengths below
        // Tolerance. For example, (3, 4, 0) has length 5 and scales by 0.2 to (0.6, 0.8, 0).
        return Scale(1.0 / Length);
    }

    /// <summary>
    /// Returns the negation of this vector.
    /// </summary>
    public Vector3D Negate() => new(-X, -Y, -Z);

    /// <summary>
    /// Computes the dot product with another vector.
    /// </summary>
    public double Dot(Vector3D other) => X * other.X + Y * other.Y + Z * other.Z;

    /// <summary>
    /// Computes the cross product with another vector.
    /// </summary>
    public Vector3D Cross(Vector3D other) => new(
        Y * other.Z - Z * other.Y,
        Z * other.X - X * other.Z,
        X * other.Y - Y * other.X);
}
