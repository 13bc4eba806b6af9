using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Lormetra.Mcp.Connect;

/// <summary>
/// The two fixed images of the Agent Mode button. On is a copper diamond with a thumb on its
/// right tip; off is a grey diamond with a thumb on its left tip.
/// A rendered <see cref="BitmapSource"/> has no file, so there is nothing to lose when a copy
/// of the tool does not get the add-in with it.
/// </summary>
internal static class AgentModeIcons
{
    private static readonly Color Copper = Color.FromRgb(200, 122, 90);
    private static readonly Color OffTrack = Color.FromRgb(138, 144, 153);
    private static readonly Color OnThumb = Color.FromRgb(255, 255, 255);
    private static readonly Color OffThumb = Color.FromRgb(242, 242, 242);

    /// <summary>A frozen button image of the requested mode.</summary>
    public static BitmapSource Create(bool on, int size)
    {
        DrawingVisual visual = new();
        using (DrawingContext context = visual.RenderOpen())
        {
            // Shapes are drawn on a 32-unit grid and scaled to the size asked for; with size 16
            // every coordinate is halved.
            context.PushTransform(new ScaleTransform(size / 32.0, size / 32.0));
            // A six-point shape whose tips are at x 2 and 30 and whose top and bottom edges are at
            // y 9 and 23.
            context.DrawGeometry(Brush(on ? Copper : OffTrack), null, Polygon(
                new Point(2, 16), new Point(9, 9), new Point(23, 9), new Point(30, 16),
                new Point(23, 23), new Point(9, 23)));
            // The thumb is centred on the right tip at x 23 when on, and on the left tip at x 9
            // when off.
            double x = on ? 23 : 9;
            context.DrawGeometry(Brush(on ? OnThumb : OffThumb), null, Polygon(
                new Point(x, 10.5), new Point(x + 5.5, 16), new Point(x, 21.5), new Point(x - 5.5, 16)));
            context.Pop();
        }

        // 96 DPI makes one device-independent unit one pixel, so the bitmap is exactly size by
        // size pixels.
        RenderTargetBitmap bitmap = new(size, size, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        // Frozen images can be used from any thread, including the one that built them on the
        // ribbon.
        bitmap.Freeze();
        return bitmap;
    }

    /// <summary>
    /// A frozen button image of the settings: three horizontal sliders with a knob each.
    /// </summary>
    public static BitmapSource CreateSettings(int size)
    {
        DrawingVisual visual = new();
        using (DrawingContext context = visual.RenderOpen())
        {
            context.PushTransform(new ScaleTransform(size / 32.0, size / 32.0));
            Brush track = Brush(OffTrack);
            Brush knob = Brush(Copper);
            Brush knobCore = Brush(OnThumb);
            DrawSlider(context, track, knob, knobCore, y: 8, knobX: 11);
            DrawSlider(context, track, knob, knobCore, y: 16, knobX: 20);
            DrawSlider(context, track, knob, knobCore, y: 24, knobX: 13);
            context.Pop();
        }

        RenderTargetBitmap bitmap = new(size, size, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        bitmap.Freeze();
        return bitmap;
    }

    private static void DrawSlider(DrawingContext context, Brush track, Brush knob, Brush knobCore, double y, double knobX)
    {
        // The track is 24 units long, from x 4 to 28, and 2.5 units thick, centred on y.
        context.DrawRectangle(track, null, new Rect(4, y - 1.25, 24, 2.5));
        context.DrawGeometry(knob, null, Polygon(
            new Point(knobX, y - 4), new Point(knobX + 4, y), new Point(knobX, y + 4), new Point(knobX - 4, y)));
        context.DrawGeometry(knobCore, null, Polygon(
            new Point(knobX, y - 1.6), new Point(knobX + 1.6, y), new Point(knobX, y + 1.6), new Point(knobX - 1.6, y)));
    }

    private static SolidColorBrush Brush(Color color)
    {
        SolidColorBrush brush = new(color);
        brush.Freeze();
        return brush;
    }

    private static StreamGeometry Polygon(params Point[] points)
    {
        StreamGeometry geometry = new();
        using (StreamGeometryContext context = geometry.Open())
        {
            // Edges are not stroked and the figure is closed, so only the fill is drawn.
            context.BeginFigure(points[0], isFilled: true, isClosed: true);
            for (int i = 1; i < points.Length; i++)
            {
                context.LineTo(points[i], isStroked: false, isSmoothJoin: false);
            }
        }
        geometry.Freeze();
        return geometry;
    }
}
