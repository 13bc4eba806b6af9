namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// Converts a section box margin given in metres to feet.
/// </summary>
public static class SectionBoxMargin
{
    /// <summary>
    /// Equals 1 / 0.3048, because one foot is exactly 0.3048 metres.
    /// </summary>
    public const double MetersToFeet = 3.280839895013123;

    public static double ToFeet(double marginMeters) => marginMeters * MetersToFeet;
}
