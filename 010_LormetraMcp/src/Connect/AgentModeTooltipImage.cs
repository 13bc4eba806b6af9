/*
 * Renders the Agent Mode tooltip illustration, a fixed 240×160 picture of a header, a
 * Settings/History tab strip and two mock cards, into a frozen bitmap. Create opens one
 * DrawingVisual, draws everything with the private helpers, then renders the visual at 96 DPI into
 * a RenderTargetBitmap. The russian flag switches only the label texts; every shape and position
 * stays the same.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Lormetra.Mcp.Connect;

/// <summary>
/// The illustration of the Agent Mode button's tooltip: a small frozen picture of the two
/// things the button opens, settings and call history.
/// </summary>
internal static class AgentModeTooltipImage
{
    /// <summary>Image width.</summary>
    public const int Width = 240;

    /// <summary>Image height.</summary>
    public const int Height = 160;

    private static readonly Color Background = Color.FromRgb(245, 245, 245);
    private static readonly Color CardBackground = Color.FromRgb(255, 255, 255);
    private static readonly Color CardBorder = Color.FromRgb(220, 220, 220);
    private static readonly Color Text = Color.FromRgb(51, 51, 51);
    private static readonly Color Muted = Color.FromRgb(119, 119, 119);
    /// <summary>
    /// Same copper values as the Agent Mode button icon, so the tooltip matches the button.
    /// </summary>
    private static readonly Color Copper = Color.FromRgb(200, 122, 90);
    private static readonly Color SubtleBar = Color.FromRgb(216, 216, 216);
    private static readonly Color OkDot = Color.FromRgb(46, 125, 50);

    /// <summary>A frozen 240×160 image.</summary>
    public static BitmapSource Create(bool russian)
    {
        DrawingVisual visual = new();
        using (DrawingContext context = visual.RenderOpen())
        {
            SolidColorBrush bg = Brush(Background);
            SolidColorBrush cardBg = Brush(CardBackground);
            Pen cardBorder = new(Brush(CardBorder), 1.0);
            cardBorder.Freeze();
            SolidColorBrush copper = Brush(Copper);
            SolidColorBrush textBrush = Brush(Text);
            SolidColorBrush mutedBrush = Brush(Muted);
            SolidColorBrush barSubtle = Brush(SubtleBar);
            SolidColorBrush dot = Brush(OkDot);

            // The 0.5 offset and the size minus one put the centre of the 1-unit pen on half
            // pixels, so the stroke covers exactly the outer pixel ring (0..1 and 239..240)
            // instead of blurring across two pixels.
            context.DrawRectangle(bg, cardBorder, new Rect(0.5, 0.5, Width - 1, Height - 1));

            DrawDiamond(context, copper, 18, 17, 4.5);
            DrawText(context, "Lormetra · Agent Mode", 28, 10, 10.5, FontWeights.SemiBold, textBrush);

            string settingsLabel = russian ? "Настройки" : "Settings";
            string historyLabel = russian ? "История" : "History";
            DrawText(context, settingsLabel, 14, 30, 9.5, FontWeights.SemiBold, textBrush);
            DrawText(context, historyLabel, 80, 30, 9.5, FontWeights.Normal, mutedBrush);
            // The copper underline runs from y 44 to 46 and the grey baseline starts at 46, so
            // they touch without overlapping and mark Settings as the selected tab.
            context.DrawRectangle(copper, null, new Rect(14, 44, 54, 2));
            context.DrawRectangle(Brush(CardBorder), null, new Rect(12, 46, 216, 1));

            context.DrawRectangle(cardBg, cardBorder, new Rect(13, 54, 214, 48));
            // Drawn after the card so the 4-unit copper edge paints over the card's fill and left
            // border.
            context.DrawRectangle(copper, null, new Rect(13, 54, 4, 48));
            DrawText(context, russian ? "Режим агента и клиенты" : "Agent Mode & Clients", 24, 60, 9, FontWeights.SemiBold, textBrush);
            DrawDiamond(context, dot, 27, 79, 2.5);
            context.DrawRectangle(barSubtle, null, new Rect(34, 77, 78, 4));
            context.DrawRectangle(copper, null, new Rect(176, 75, 42, 8));
            DrawDiamond(context, dot, 27, 91, 2.5);
            context.DrawRectangle(barSubtle, null, new Rect(34, 89, 64, 4));

            context.DrawRectangle(cardBg, cardBorder, new Rect(13, 110, 214, 38));
            DrawText(context, russian ? "Уведомления и история" : "Toasts & History", 22, 116, 9, FontWeights.SemiBold, textBrush);
            context.DrawRectangle(copper, null, new Rect(22, 133, 8, 8));
            context.DrawRectangle(barSubtle, null, new Rect(35, 135, 96, 4));
        }

        // Bitmap size equals Width×Height at 96 DPI, so one drawing unit is one pixel; unlike the
        // button icons there is no scale transform.
        RenderTargetBitmap bitmap = new(Width, Height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        // Freezing makes the bitmap read-only and usable from any thread.
        bitmap.Freeze();
        return bitmap;
    }

    private static void DrawText(DrawingContext context, string text, double x, double y, double size, FontWeight weight, Brush brush)
    {
        Typeface typeface = new(new FontFamily("Segoe UI"), FontStyles.Normal, weight, FontStretches.Normal);
        // pixelsPerDip of 1 matches the 96 DPI target; the culture comes from the current UI
        // culture, not from the russian argument.
        FormattedText formatted = new(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, size, brush, 1);
        context.DrawText(formatted, new Point(x, y));
    }

    /// <summary>
    /// The four corners lie at distance r from the centre along the axes; for example, (18, 17)
    /// with r 4.5 spans x 13.5 to 22.5 and y 12.5 to 21.5.
    /// </summary>
    private static void DrawDiamond(DrawingContext context, Brush fill, double cx, double cy, double r)
    {
        StreamGeometry geometry = new();
        using (StreamGeometryContext sg = geometry.Open())
        {
            sg.BeginFigure(new Point(cx, cy - r), isFilled: true, isClosed: true);
            // Lines are unstroked because the diamond is only filled; the null pen passed to
            // DrawGeometry draws no outline.
            sg.LineTo(new Point(cx + r, cy), false, false);
            sg.LineTo(new Point(cx, cy + r), false, false);
            sg.LineTo(new Point(cx - r, cy), false, false);
        }
        geometry.Freeze();
        context.DrawGeometry(fill, null, geometry);
    }

    private static SolidColorBrush Brush(Color color)
    {
        SolidColorBrush brush = new(color);
        brush.Freeze();
        return brush;
    }
}
