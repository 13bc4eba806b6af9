namespace Lormetra.Mcp.Tools
{
    // A rectangle of the screen in pixels.

    internal readonly record struct PixelRect(int Left, int Top, int Width, int Height)
    {
        public int Right => Left + Width;

        public int Bottom => Top + Height;

        // Width x Height, as text.
        public string SizeText =>
            Width.ToString(System.Globalization.CultureInfo.InvariantCulture) + " x "
            + Height.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    // Sizing the window, pure: no Win32 in here.
    internal static class WindowFrameMath
    {
        /// <summary>
        /// Sizes and positions within 2 pixels count as equal, which absorbs small rounding by the
        /// window system.
        /// </summary>
        public const int Tolerance = 2;

        // Where the outer rectangle has to go so the visible one lands on target: the border that
        // the current outer rectangle shows in addition to the visible one is added on every side
        // again.
        public static PixelRect OuterForVisible(PixelRect wantedVisible, PixelRect currentOuter, PixelRect currentVisible)
        {
            // Borders are the outer minus visible gaps taken from the current window; a bigger
            // outer frame gives positive borders.
            var borderLeft = currentVisible.Left - currentOuter.Left;
            var borderTop = currentVisible.Top - currentOuter.Top;
            var borderRight = currentOuter.Right - currentVisible.Right;
            var borderBottom = currentOuter.Bottom - currentVisible.Bottom;

            // Example: wanted visible (100,100,800,600), outer (0,0,820,630), visible
            // (10,0,800,620) give borders 10, 0, 10, 10 and result (90,100,820,610).
            return new PixelRect(
                wantedVisible.Left - borderLeft,
                wantedVisible.Top - borderTop,
                wantedVisible.Width + borderLeft + borderRight,
                wantedVisible.Height + borderTop + borderBottom);
        }

        /// <summary>
        /// Only width and height; position is ignored here.
        /// </summary>
        public static bool SizeDiffers(PixelRect wanted, PixelRect actual) =>
            System.Math.Abs(wanted.Width - actual.Width) > Tolerance
            || System.Math.Abs(wanted.Height - actual.Height) > Tolerance;

        public static bool Differs(PixelRect wanted, PixelRect actual) =>
            SizeDiffers(wanted, actual)
            || System.Math.Abs(wanted.Left - actual.Left) > Tolerance
            || System.Math.Abs(wanted.Top - actual.Top) > Tolerance;
    }
}
