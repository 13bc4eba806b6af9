namespace Lormetra.WhatsChanged.Core;

/// <summary>
/// The graphics-override state of one graphic style. The core only ever sees this
/// snapshot, and PluginOverrideSignature decides from it alone whether a graphic style
/// is an overlay mark the plugin drew.
/// </summary>
// Nullable colors: a null (r,g,b) means that channel is absent from the overrides.
public sealed record OverrideSnapshot(
    (byte R, byte G, byte B)? ProjectionLineColor,
    (byte R, byte G, byte B)? CutLineColor,
    (byte R, byte G, byte B)? SurfaceForegroundColor,
    int ProjectionLineWeight,
    int CutLineWeight,
    int SurfaceTransparency,
    bool Halftone);
