namespace Lormetra.Mcp.Tools;

/// <summary>
/// A point in model coordinates.
/// </summary>
/// <param name="X">The X coordinate.</param>
/// <param name="Y">The Y coordinate.</param>
/// <param name="Z">The Z coordinate.</param>
internal readonly record struct ZoomPoint(double X, double Y, double Z);

/// <summary>
/// Two opposite corners of the rectangle to show.
/// </summary>
internal readonly record struct ZoomCorners(ZoomPoint First, ZoomPoint Second);
