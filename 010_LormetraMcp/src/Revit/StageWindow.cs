using System.Collections.Generic;
using System.Runtime.InteropServices;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Reads and sets the size, place and state of Revit's main window through Win32. Sizes are of
/// the visible frame (what DWM draws), which <see cref="WindowFrameMath"/> turns into the outer
/// rectangle Windows takes.
/// </summary>
internal static class StageWindow
{
    private const int SwMaximize = 3;
    private const int SwRestore = 9;
    private const uint SwpNoZOrder = 0x0004;
    private const uint SwpNoActivate = 0x0010;
    private const int DwmwaExtendedFrameBounds = 9;

    public static StageWindowState Read(nint window)
    {
        PixelRect visible = Visible(window);
        return new StageWindowState(visible.Left, visible.Top, visible.Width, visible.Height,
            IsZoomed(window) ? "maximized" : "normal");
    }

    public static void Apply(nint window, StagePlan plan, ICollection<string> notes)
    {
        switch (plan.Window)
        {
            case WindowChange.Maximize:
                ShowWindow(window, SwMaximize);
                return;
            case WindowChange.Restore:
                ShowWindow(window, SwRestore);
                return;
            case WindowChange.Resize:
                // A maximized window ignores a new size, so it is restored first.
                if (IsZoomed(window)) ShowWindow(window, SwRestore);
                PixelRect visible = Visible(window);
                var wanted = new PixelRect(plan.X ?? visible.Left, plan.Y ?? visible.Top,
                    plan.Width ?? visible.Width, plan.Height ?? visible.Height);
                PixelRect outer = WindowFrameMath.OuterForVisible(wanted, Outer(window), visible);
                SetWindowPos(window, 0, outer.Left, outer.Top, outer.Width, outer.Height, SwpNoZOrder | SwpNoActivate);
                PixelRect actual = Visible(window);
                if (WindowFrameMath.Differs(wanted, actual))
                {
                    notes.Add($"The window is {actual.SizeText} at {actual.Left},{actual.Top} instead of {wanted.SizeText} at {wanted.Left},{wanted.Top}: the screen or Windows did not allow more.");
                }
                return;
        }
    }

    private static PixelRect Outer(nint window)
    {
        GetWindowRect(window, out Rect rect);
        return rect.ToPixels();
    }

    /// <summary>The frame DWM draws; the outer rectangle when DWM cannot tell.</summary>
    private static PixelRect Visible(nint window)
    {
        return DwmGetWindowAttribute(window, DwmwaExtendedFrameBounds, out Rect rect, Marshal.SizeOf<Rect>()) == 0
            ? rect.ToPixels()
            : Outer(window);
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct Rect
    {
        public int Left, Top, Right, Bottom;

        public PixelRect ToPixels() => new(Left, Top, Right - Left, Bottom - Top);
    }

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(nint window, out Rect rect);

    [DllImport("user32.dll")]
    private static extern bool IsZoomed(nint window);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(nint window, int command);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(nint window, nint insertAfter, int x, int y, int width, int height, uint flags);

    [DllImport("dwmapi.dll")]
    private static extern int DwmGetWindowAttribute(nint window, int attribute, out Rect value, int size);
}
