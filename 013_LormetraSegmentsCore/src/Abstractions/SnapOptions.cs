/*
 * Groups the snapping tolerances into one immutable value, with lengths in feet and angles in
 * degrees, and offers a default preset plus a denser-corner preset built from it.
 */
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Abstractions;

public readonly record struct SnapOptions(
    double EndpointToleranceFeet,
    double SideToleranceFeet,
    double MaxSideAngleDegrees,
    double PlaneToleranceFeet,
    double ReleaseMultiplier,
    double SwitchMarginFeet,
    double HostCornerToleranceFeet,
    double CornerApproachFeet,
    double CornerSectorDeadZoneDegrees,
    double EdgeStepFeet,
    double DenseCornerSpacingFeet)
{
    /// <summary>
    /// Each feet value is the millimetre figure noted above it divided by 304.8, e.g. 40 mm / 304.8
    /// = 0.13123… ft.
    /// </summary>
    public static SnapOptions Default { get; } = new(
        // 40 mm
        EndpointToleranceFeet: 0.13123359580052493,
        // 30 mm
        SideToleranceFeet: 0.09842519685039369,
        MaxSideAngleDegrees: 15,
        // 5 mm
        PlaneToleranceFeet: 0.016404199475065617,
        ReleaseMultiplier: 1.15,
        // 10 mm
        SwitchMarginFeet: 0.03280839895013123,
        // 12 mm
        HostCornerToleranceFeet: 0.03937007874015748,
        // 15 mm
        CornerApproachFeet: 0.049212598425196846,
        CornerSectorDeadZoneDegrees: 45,
        // 5 mm
        EdgeStepFeet: 0.016404199475065617,
        // 50 mm
        DenseCornerSpacingFeet: 0.16404199475065617);

    /// <summary>
    /// The `with` expression copies Default and overrides only the two corner fields, tightening
    /// them from 12 mm to 10 mm and from 15 mm to 12 mm.
    /// </summary>
    public static SnapOptions DenseHostCorners { get; } = Default with
    {
        // 10 mm
        HostCornerToleranceFeet = 0.03280839895013123,
        // 12 mm
        CornerApproachFeet = 0.03937007874015748
    };
}
