/*
 * Renders the Agent Mode ribbon icons as frozen bitmaps at any square pixel size. Both methods
 * draw on a 32-unit design grid scaled by size/32 and rasterise at 96 dpi. They fill shapes
 * without outlines through the shared Brush and Polygon helpers. Create draws an on/off toggle,
 * and CreateSettings draws three sliders.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Lormetra.Mcp.Connect
{
    internal static class AgentModeIcons
    {
        private static readonly Color Copper = Color.FromRgb(0xC8, 0x7A, 0x5A);
        private static readonly Color OffTrack = Color.FromRgb(0x8A, 0x90, 0x99);
        private static readonly Color OnThumb = Color.FromRgb(0xFF, 0xFF, 0xFF);
        private static readonly Color OffThumb = Color.FromRgb(0xF2, 0xF2, 0xF2);

        public static BitmapSource Create(bool on, int size)
        {
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                // Scales the 32-unit grid to the requested size: 16 gives 0.5, so the track
                // spanning x 2 to 30 covers pixels 1 to 15.
                context.PushTransform(new ScaleTransform(size / 32.0, size / 32.0));
                context.DrawGeometry(Brush(on ? Copper : OffTrack), null,
                    Polygon(new Point(2, 16), new Point(9, 9), new Point(23, 9),
                            new Point(30, 16), new Point(23, 23), new Point(9, 23)));
                // The knob diamond is 11 units across and sits over the right end of the track
                // when on and the left end when off.
                double knobX = on ? 23 : 9;
                context.DrawGeometry(Brush(on ? OnThumb : OffThumb), null,
                    Polygon(new Point(knobX, 10.5), new Point(knobX + 5.5, 16),
                            new Point(knobX, 21.5), new Point(knobX - 5.5, 16)));
                context.Pop();
            }

            var bitmap = new RenderTargetBitmap(
                size, size, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            // Freezing makes the bitmap read-only and usable from other threads.
            bitmap.Freeze();
            return bitmap;
        }

        public static BitmapSource CreateSettings(int size)
        {
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.PushTransform(new ScaleTransform(size / 32.0, size / 32.0));
                var track = Brush(OffTrack);
                var knob = Brush(Copper);
                var knobCore = Brush(OnThumb);
                // Three sliders at y 8, 16 and 24, each with its knob at a different x position.
                DrawSlider(context, track, knob, knobCore, 8, 11);
                DrawSlider(context, track, knob, knobCore, 16, 20);
                DrawSlider(context, track, knob, knobCore, 24, 13);
                context.Pop();
            }
            var bitmap = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }

        private static void DrawSlider(DrawingContext context, Brush track, Brush knob,
            Brush knobCore, double y, double knobX)
        {
            // The track runs from x 4 to 28, is 2.5 units thick and is centred on y; a copper
            // diamond of radius 4 gets a white core of radius 1.6.
            context.DrawRectangle(track, null, new Rect(4, y - 1.25, 24, 2.5));
            context.DrawGeometry(knob, null,
                Polygon(new Point(knobX, y - 4), new Point(knobX + 4, y),
                        new Point(knobX, y + 4), new Point(knobX - 4, y)));
            context.DrawGeometry(knobCore, null,
                Polygon(new Point(knobX, y - 1.6), new Point(knobX + 1.6, y),
                        new Point(knobX, y + 1.6), new Point(knobX - 1.6, y)));
        }

        private static SolidColorBrush Brush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        private static StreamGeometry Polygon(params Point[] points)
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                // The figure is closed, filled and unstroked; an empty array throws on points[0].
                context.BeginFigure(points[0], true, true);
                for (int i = 1; i < points.Length; i++)
                    context.LineTo(points[i], false, false);
            }
            geometry.Freeze();
            return geometry;
        }
    }
}
