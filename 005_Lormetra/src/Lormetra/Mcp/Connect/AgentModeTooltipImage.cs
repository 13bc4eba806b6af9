/*
 * Draws the ribbon tooltip picture in one pass on a DrawingVisual and rasterises it to a frozen
 * bitmap. The layout is fixed in pixel coordinates: a framed background and a header diamond with
 * the title. Below come Settings and History tab labels with a copper underline under Settings.
 * Then a mode card with a copper edge stripe, two status rows and a copper pill, and a toasts card
 * at the bottom. The russian flag swaps only the labels; the title and every shape stay the same.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Lormetra.Mcp.Connect
{
    /// <summary>
    /// Pictorial tooltip image for the Agent Mode ribbon button: a small schematic of
    /// the Settings &amp; History window drawn with Media geometry, 240x160 at 96 dpi.
    /// </summary>
    internal static class AgentModeTooltipImage
    {
        public const int Width = 240;
        public const int Height = 160;

        private static readonly Color Background = Color.FromRgb(0xF5, 0xF5, 0xF5);
        private static readonly Color CardBackground = Color.FromRgb(0xFF, 0xFF, 0xFF);
        private static readonly Color CardBorder = Color.FromRgb(0xDC, 0xDC, 0xDC);
        private static readonly Color Text = Color.FromRgb(0x33, 0x33, 0x33);
        private static readonly Color Muted = Color.FromRgb(0x77, 0x77, 0x77);
        private static readonly Color SubtleBar = Color.FromRgb(0xD8, 0xD8, 0xD8);
        private static readonly Color Copper = Color.FromRgb(0xC8, 0x7A, 0x5A);
        private static readonly Color OkDot = Color.FromRgb(0x2E, 0x7D, 0x32);

        public static BitmapSource Create(bool russian)
        {
            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                // Brushes and the border pen are created and frozen up front, then reused across
                // the shapes below.
                SolidColorBrush backgroundBrush = Brush(Background);
                SolidColorBrush cardBrush = Brush(CardBackground);
                var pen = new Pen(Brush(CardBorder), 1.0);
                pen.Freeze();
                SolidColorBrush copperBrush = Brush(Copper);
                SolidColorBrush textBrush = Brush(Text);
                SolidColorBrush mutedBrush = Brush(Muted);
                SolidColorBrush subtleBarBrush = Brush(SubtleBar);
                SolidColorBrush okDotBrush = Brush(OkDot);

                // Inset by half a pixel and shrunk by one, so the 1-pixel border is centred on
                // whole pixels and stays inside the bitmap.
                context.DrawRectangle(
                    backgroundBrush,
                    pen,
                    new Rect(0.5, 0.5, Width - 1.0, Height - 1.0));

                DrawDiamond(context, copperBrush, 18.0, 17.0, 4.5);
                DrawText(context, "Lormetra" + " · " + "Agent Mode", 28.0, 10.0, 10.5,
                    FontWeights.SemiBold, textBrush);

                string settingsText = russian ? "Настройки" : "Settings";
                string historyText = russian ? "История" : "History";
                DrawText(context, settingsText, 14.0, 30.0, 9.5,
                    FontWeights.SemiBold, textBrush);
                DrawText(context, historyText, 80.0, 30.0, 9.5,
                    FontWeights.Normal, mutedBrush);

                // The copper underline spans x 14 to 68, under the Settings label at x 14; the
                // 1-pixel divider starts just below it at y 46.
                context.DrawRectangle(copperBrush, null,
                    new Rect(14.0, 44.0, 54.0, 2.0));
                context.DrawRectangle(Brush(CardBorder), null,
                    new Rect(12.0, 46.0, 216.0, 1.0));

                // Mode row card with status text and a color toggle pill.
                context.DrawRectangle(cardBrush, pen,
                    new Rect(13.0, 54.0, 214.0, 48.0));
                // The card spans y 54 to 102, and this 4-pixel copper stripe covers its left edge
                // at full height.
                context.DrawRectangle(copperBrush, null,
                    new Rect(13.0, 54.0, 4.0, 48.0));
                DrawText(context, russian ? "Режим агента и клиенты"
                        : "Agent Mode & Clients", 24.0, 60.0, 9.0,
                    FontWeights.SemiBold, textBrush);
                // Each status row is a green diamond at x 27 followed by a grey bar of a different
                // length; the copper pill spanning x 176 to 218 sits on the first row.
                DrawDiamond(context, okDotBrush, 27.0, 79.0, 2.5);
                context.DrawRectangle(subtleBarBrush, null,
                    new Rect(34.0, 77.0, 78.0, 4.0));
                context.DrawRectangle(copperBrush, null,
                    new Rect(176.0, 75.0, 42.0, 8.0));
                DrawDiamond(context, okDotBrush, 27.0, 91.0, 2.5);
                context.DrawRectangle(subtleBarBrush, null,
                    new Rect(34.0, 89.0, 64.0, 4.0));

                // Notification settings card.
                context.DrawRectangle(cardBrush, pen,
                    new Rect(13.0, 110.0, 214.0, 38.0));
                // This card spans y 110 to 148, leaving an 8-pixel gap after the mode card and 12
                // pixels above the bottom edge.
                DrawText(context, russian ? "Уведомления и история"
                        : "Toasts & History", 22.0, 116.0, 9.0,
                    FontWeights.SemiBold, textBrush);
                context.DrawRectangle(copperBrush, null,
                    new Rect(22.0, 133.0, 8.0, 8.0));
                context.DrawRectangle(subtleBarBrush, null,
                    new Rect(35.0, 135.0, 96.0, 4.0));
            }

            var bitmap = new RenderTargetBitmap(
                Width, Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }

        private static void DrawText(
            DrawingContext context,
            string text,
            double x,
            double y,
            double size,
            FontWeight weight,
            Brush brush)
        {
            // The text position is the top-left of the laid-out line, and pixelsPerDip 1.0 matches
            // the 96 dpi bitmap.
            var typeface = new Typeface(new FontFamily("Segoe UI"),
                FontStyles.Normal, weight, FontStretches.Normal);
            var formatted = new FormattedText(
                text,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                typeface,
                size,
                brush,
                1.0);
            context.DrawText(formatted, new Point(x, y));
        }

        private static void DrawDiamond(
            DrawingContext context, Brush fill, double cx, double cy, double r)
        {
            var geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                // The four corners lie r along each axis from the centre: r 4.5 at (18, 17) spans
                // x 13.5 to 22.5 and y 12.5 to 21.5.
                ctx.BeginFigure(new Point(cx, cy - r), isFilled: true, isClosed: true);
                ctx.LineTo(new Point(cx + r, cy), isStroked: false, isSmoothJoin: false);
                ctx.LineTo(new Point(cx, cy + r), isStroked: false, isSmoothJoin: false);
                ctx.LineTo(new Point(cx - r, cy), isStroked: false, isSmoothJoin: false);
            }
            geometry.Freeze();
            context.DrawGeometry(fill, null, geometry);
        }

        private static SolidColorBrush Brush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
