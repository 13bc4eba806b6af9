/*
 * Wraps a long plate number that the constructor accepts only when it is above zero; equality,
 * hashing, the == and != operators and ToString all rest on that single value.
 */
using System;

namespace Lormetra.Segments.Domain.ValueObjects;

/// <summary>
/// Positive numeric identifier of a plate. Immutable, compared by value.
/// </summary>
public readonly struct PlateId : IEquatable<PlateId>
{
    public PlateId(long value)
    {
        // Zero and every negative value throw, so 1 is the smallest id the constructor accepts.
        if (!(value > 0L))
            throw new ArgumentOutOfRangeException(nameof(value), "Plate id must be positive.");

        Value = value;
    }

    public long Value { get; }

    public bool Equals(PlateId other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is PlateId other && Equals(other);

    /// <summary>
    /// Hashing the same long that Equals compares means equal ids always produce equal hash codes.
    /// </summary>
    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString();

    public static bool operator ==(PlateId left, PlateId right) => left.Equals(right);

    public static bool operator !=(PlateId left, PlateId right) => !left.Equals(right);
}
