namespace Lormetra.Mcp.Tools;

/// <summary>
/// A rectangle in pixels, screen coordinates with Top growing downward, used to compare
/// window bounds.
/// </summary>
/// <param name="Left">The left edge.</param>
/// <param name="Top">The top edge.</param>
/// <param name="Width">The width.</param>
/// <param name="Height">The height.</param>
internal readonly record struct PixelRect(int Left, int Top, int Width, int Height)
{
    /// <summary>
    /// The right edge.
    /// </summary>
    public int Right =>
        Left + Width;

    /// <summary>
    /// The bottom edge.
    /// </summary>
    public int Bottom =>
        Top + Height;

    /// <summary>
    /// The size as <c>1200 x 800</c>, in pixels.
    /// </summary>
    public string SizeText =>
        Width.ToString(System.Globalization.CultureInfo.InvariantCulture)
            + " x "
            + Height.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
