namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// Recognises an override set as one the plugin draws. Halftone overrides are never a
/// plugin mark.
///
/// A style is a plugin mark in two cases:
/// - A paletteless mark: no colour channel set, both line weights unset (negative) and a
///   surface transparency of 85.
/// - A palette-coloured mark: the same colour on projection line, cut line and surface
///   foreground at one of the two fixed weight/transparency recipes (5/5/35 or 7/7/1).
///
/// Exact equality, never saturation, brightness or hue thresholds.
/// </summary>
public static class PluginOverrideSignature
{
    /// <summary>
    /// Returns true only for the two exact override recipes below; any other combination is treated
    /// as a user's own override.
    /// </summary>
    public static bool IsPluginOverride(OverrideSnapshot snapshot)
    {
        if (snapshot.Halftone)
            return false;

        // A colour channel counts as set whenever it is non-null, so a mark with even one colour
        // cannot take the paletteless path.
        bool noColour = snapshot.ProjectionLineColor is null
            && snapshot.CutLineColor is null
            && snapshot.SurfaceForegroundColor is null;
        bool isPaletteless = noColour && snapshot.ProjectionLineWeight < 0
                             && snapshot.CutLineWeight < 0 && snapshot.SurfaceTransparency == 85;
        if (isPaletteless)
            return true;

        // Full three-way equality - missing (null) channels count as unequal.
        if (snapshot.ProjectionLineColor is not { } projection
            || !Equals(snapshot.CutLineColor, projection)
            || !Equals(snapshot.SurfaceForegroundColor, projection))
            return false;

        // Only weights and transparency are checked here; the three colours were already proven
        // identical, so any palette colour qualifies.
        bool isHigh = snapshot.ProjectionLineWeight == 5 && snapshot.CutLineWeight == 5
                      && snapshot.SurfaceTransparency == 35;
        bool isLow = snapshot.ProjectionLineWeight == 7 && snapshot.CutLineWeight == 7
                     && snapshot.SurfaceTransparency == 1;
        return isHigh || isLow;
    }
}
