using System;

namespace Lormetra.Segments.Domain.ValueObjects;

/// <summary>
/// Dimensions of the flat segment bodies —
/// in <b>feet</b> (Revit internal length unit).
///
/// Length = length of the cut blank, Width = flat dimension of the panel,
/// Thickness = plate thickness.
/// </summary>
public readonly record struct Dimensions
{

    /// <summary>Default sheet thickness of 10 mm in feet.</summary>
    public const double DefaultThicknessFeet = 0.03280839895013123;

    /// <summary>
    /// Every edge must be strictly positive, so zero or negative sizes throw. This means a
    /// default(Dimensions) with all zeros never passes through this constructor.
    /// </summary>
    public Dimensions (double length, double width, double thickness)
    {
        // Each value is checked separately, and the exception names the failing argument and
        // reports its value.
        if (length <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(length), length, "Length must be positive.");
        if (width <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(width), width, "Width must be positive.");
        if (thickness <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(thickness), thickness, "Thickness must be positive.");

        // Values are stored in feet exactly as passed. DefaultThicknessFeet works out as 10 mm
        // divided by 304.8 mm per foot.
        Length = length;
        Width = width;
        Thickness = thickness;
    }

    /// <summary>Length of the cut panel in feet.</summary>
    public double Length { get; }

    /// <summary>Flat dimension of the panel in feet.</summary>
    public double Width { get; }

    /// <summary>Thickness of the sheet in feet.</summary>
    public double Thickness { get; }
}
