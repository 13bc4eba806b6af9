namespace Lormetra.Mcp.Tools;

using System;

/// <summary>
/// Turns a wanted <em>visible</em> rectangle into the rectangle to ask for.
/// </summary>
/// <remarks>
/// <para>
/// <c>WPF</c> sets <c>Left</c>, <c>Top</c>, <c>Width</c> and <c>Height</c> from the
/// <em>outer</em> window, the frame included. The ask is about the inside, so it has to
/// be converted, using the size of the frame.
/// </para>
/// <para>
/// Pure rectangle math with no Windows call.
/// </para>
/// </remarks>
internal static class WindowFrameMath
{
    /// <summary>
    /// Two pixels of rounding play, DPI scaling in and out included.
    /// </summary>
    public const int Tolerance = 2;

    /// <summary>
    /// The outer rectangle to hand <c>WPF</c>, so the <em>visible</em> part ends up where
    /// <paramref name="wantedVisible"/> asks.
    /// </summary>
    /// <param name="wantedVisible">The rectangle the visible window should cover.</param>
    /// <param name="currentOuter">The window's outer rectangle as it is now.</param>
    /// <param name="currentVisible">The visible part of that window as it is now.</param>
    /// <returns>The outer rectangle to request.</returns>
    public static PixelRect OuterForVisible(PixelRect wantedVisible, PixelRect currentOuter, PixelRect currentVisible)
    {
        // Each inset is how far the visible edge sits inside the outer edge, measured from the
        // window as it stands now, on the assumption that the frame keeps its thickness after the
        // move. For outer (100,100,1216,808) and visible (108,100,1200,800), the insets come to
        // left 8, top 0, right 8, bottom 8.
        var insetLeft = currentVisible.Left - currentOuter.Left;
        var insetTop = currentVisible.Top - currentOuter.Top;
        var insetRight = currentOuter.Right - currentVisible.Right;
        var insetBottom = currentOuter.Bottom - currentVisible.Bottom;
        // Moving the corner out by the left and top insets and growing the size by both insets
        // along each axis gives the outer rectangle. Asking for a visible (0,0,1200,800) with the
        // insets above yields (-8,0,1216,808).
        return new(
            wantedVisible.Left - insetLeft,
            wantedVisible.Top - insetTop,
            wantedVisible.Width + insetLeft + insetRight,
            wantedVisible.Height + insetTop + insetBottom);
    }

    /// <summary>
    /// Whether their sizes differ by more than <see cref="Tolerance"/>, which counts the
    /// window as not fitting.
    /// </summary>
    public static bool SizeDiffers(PixelRect wanted, PixelRect actual) =>
        Math.Abs(wanted.Width - actual.Width) > Tolerance
            || Math.Abs(wanted.Height - actual.Height) > Tolerance;

    /// <summary>
    /// Whether their sizes or positions differ by more than <see cref="Tolerance"/>.
    /// </summary>
    public static bool Differs(PixelRect wanted, PixelRect actual) =>
        SizeDiffers(wanted, actual)
            || Math.Abs(wanted.Left - actual.Left) > Tolerance
            || Math.Abs(wanted.Top - actual.Top) > Tolerance;
}
